/*
 * Extension method that returns the component of type T on child's GameObject, adding one when
 * none is present.
 */
using System.Xml.Serialization;
using UnityEngine;

public static class MethodExtensionForMonoBehaviourTransform
{
	public static T GetOrAddComponent<T> (this Component child) where T : Component
	{
		T result = child.GetComponent<T> ();
		if (result == null) {
			result = child.gameObject.AddComponent<T> ();
		}
		
		return result;
	}
}
