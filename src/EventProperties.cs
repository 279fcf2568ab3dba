/*
 * Collects string key/value pairs for one analytics event; adding an existing key replaces its
 * value.
 */
using System.Collections.Generic;

public class EventProperties {

	Dictionary<string, string> properties;
	
	public EventProperties()
	{
		properties = new Dictionary<string, string> ();
	}
	
	public void AddProperty (string key, string value)
	{
		properties [key] = value;
	}
	
	public Dictionary<string, string> GetProperties ()
	{
		return properties;
	}
}
