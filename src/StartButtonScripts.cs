/*
 * Button that disables itself on click before running the optional onClick delegate, blocking
 * repeat clicks until it is re-enabled.
 */
using UnityEngine;

public class StartButtonScripts : MonoBehaviour {
	public delegate void VoidDelegate();
	public VoidDelegate onClick;

	void OnClick(){
		SetButtonEnable(false);
		if(onClick != null) {
			onClick();
		}
	}

	public void SetButtonEnable(bool isEnable){
		GetComponent<UIButton>().isEnabled = isEnable;
	}
}
