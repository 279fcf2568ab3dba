/*
 * Keeps one shared controller and runs scene changes through a "PreMain" scene. LoadScene stores
 * the target in a static field and loads PreMain. When the controller's Start runs there, it
 * additively loads the stored scene.
 */
using UnityEngine;

public class CommonObjectsController : MonoBehaviour {
	private static CommonObjectsController instance;
	public static GameObject cardCamera;
	private static string sceneName = string.Empty;
	
	void Awake(){
		// A second copy destroys its own GameObject, yet the line below still runs for it.
		if(instance == null){
			instance = this;
		}else{
			Destroy(gameObject);
		};
		TransitionMaskController.TransitionHold(false);
	}
	
	// Use this for initialization
	void Start () {
		if(sceneName != string.Empty){
			Application.LoadLevelAdditiveAsync(sceneName);
			// The transition is ended here for every target scene except "Tournament".
			if(sceneName != "Tournament"){
				TransitionMaskController.TransitionEnd();
			}
		}
	}
	
	public static void LoadScene(string scene){
		sceneName = scene;
		GlobalObjects.nowScene = sceneName;
		Singleton<AndroidBackManager>.Instance.ClearHistory();
		
		Application.LoadLevel("PreMain");
	}
	
	public static void DestroySelf(){
		if(instance != null){
			Destroy(instance.gameObject);	
		}
	}
}
