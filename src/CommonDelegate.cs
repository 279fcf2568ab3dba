/// <summary>
/// Callback run when a request list panel closes.
/// </summary>
public class CommonDelegate
{
	public delegate void CommonVoidDelegate();
}
