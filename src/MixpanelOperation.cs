/*
 * Pairs a profile operation with its JSON data for StoreUserProfiles.
 */
using SimpleJSON;

public class MixpanelOperation {
	
	public enum Operation
	{
		SET = 0,
		SET_ONCE = 1,
		APPEND = 2,
		UNION = 3,
		UNSET = 4,
		DELETE = 5
	}

	private Operation operation;
	private JSONData data;

	public MixpanelOperation (Operation operation, JSONData data)
	{
		this.operation = operation;
		this.data = data;
	}
	
	public string GetOperationKey ()
	{
		// Lowercases the enum name with a $ prefix, so SET_ONCE becomes $set_once.
		return string.Format ("${0}", operation.ToString ().ToLower ());
	}

	public JSONNode GetOperationData ()
	{
		return data;
	}
}
