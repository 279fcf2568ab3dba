/*
 * Switches the main view to the Quests scene when clicked. The coroutine is started through
 * CoroutineController rather than on this component. If the camera transition starts, it destroys
 * objects tagged with the current scene name, records Quests as the current scene, refreshes every
 * menu button sprite, then waits for the camera animator's transition before loading the scene
 * additively.
 */
using UnityEngine;
using System.Collections;

public class MainQuestsButton : MonoBehaviour
{
    private void OnClick()
    {
        CoroutineController.GetInstance().MAStartCoroutine(ChangeScene());
    }

    IEnumerator ChangeScene()
    {
        string sceneName = "Quests";
        // When PlayAnimation returns false, nothing is destroyed or loaded.
        if (SceneCameraController.PlayAnimation(sceneName))
        {
            GameObject[] oldSceneObjs;
            oldSceneObjs = GameObject.FindGameObjectsWithTag(GlobalObjects.nowScene);
            if (oldSceneObjs != null)
            {
                for (int i = 0; i < oldSceneObjs.Length; i++)
                {
                    Destroy(oldSceneObjs[i]);
                }
                oldSceneObjs = null;
            }
            // Recorded before the menu buttons refresh right below.
            GlobalObjects.nowScene = sceneName;

            MenuButtonScript[] menuButtons = FindObjectsOfType<MenuButtonScript>();
            for (int i = 0; i < menuButtons.Length; i++)
            {
                menuButtons[i].UpdateButtonSprite();
            }

            // start scene change animation,
            // do actual scene changing when animation is ended 
            // or  blocking UI when animation playing 
            Animator myAnimator = SceneCameraController.GetAnimator();
            // Waits 0.2 seconds, then a frame at a time until layer 0 of the camera animator
            // leaves its transition.
            yield return new WaitForSeconds(0.2f);
            while (myAnimator.IsInTransition(0))
            {
                yield return null;
            }
            Application.LoadLevelAdditiveAsync(sceneName);
        }
        yield return null;
    }
}
