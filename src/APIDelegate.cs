/// <summary>
/// Callback types of the server calls: APIBase reports the finished call or its status and message; FeedbackAPI only
/// success or a message.
/// </summary>
public class APIDelegate
{
	public delegate void APICompleteDelegate(APIBase api);

	public delegate void APIErrorDelegate(APIBase api, int status, string message);

	public delegate void FeedbackAPICompleteDelegate();

	public delegate void FeedbackAPIErrorDelegate(string message);
}
