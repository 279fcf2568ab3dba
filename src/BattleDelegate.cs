/// <summary>
/// Callback run when an enhance or evolve animation has finished.
/// </summary>
public class BattleDelegate
{
	public delegate void VoidDelegate();
}
