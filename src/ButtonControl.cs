/*
 * Static helpers that attach an NGUI click or press callback to a GameObject, adding a
 * UIEventListener first when the object has none.
 */
using UnityEngine;

public class ButtonControl{
	
	public static void AddEventListenerComponent(GameObject obj , UIEventListener.VoidDelegate method)
	{
		if(obj.GetComponent<UIEventListener>() == null)
		{
			obj.AddComponent<UIEventListener>();
		}
		// The assignment replaces any earlier onClick handler rather than adding to it.
		UIEventListener.Get(obj).onClick = method;
	}

    public static void AddPressEventListenerComponent(GameObject obj , UIEventListener.BoolDelegate method)
    {
        if (obj.GetComponent<UIEventListener>() == null)
        {
            obj.AddComponent<UIEventListener>();
        }
        UIEventListener.Get(obj).onPress = method;
    }
}
