/*
 * Shows a shared loading mask while requests are pending, using a static reference count. Each
 * GetInstance call adds one and shows the mask, and each Hide removes one and hides the mask when
 * the count reaches zero. The mask object is created from a Resources prefab on first use and kept
 * across scene loads.
 */
using UnityEngine;

public class LoadingAPIMaskController : MonoBehaviour {

    private static int count;

    private static LoadingAPIMaskController loadingAPIMakeController = null;

    /// <summary>
    /// Creates the mask on first use and shows it.
    /// </summary>
    public static LoadingAPIMaskController GetInstance()
    {
        if (loadingAPIMakeController == null)
        {
            GameObject maskObject = Instantiate(Resources.Load("LoadAPIMaskPrefab", typeof(GameObject))) as GameObject;
            loadingAPIMakeController = maskObject.GetComponent<LoadingAPIMaskController>();
            DontDestroyOnLoad(loadingAPIMakeController.gameObject);
        }

        count++;
        loadingAPIMakeController.gameObject.SetActive(true);
        return loadingAPIMakeController;
    }

    private void Start()
    {
        transform.parent = GameObject.Find("UI Root").transform;
        transform.localPosition = new Vector3(-184.32f, -435.2f, 0f);
        transform.localScale = Vector3.one;
        name = "loadAPIMask";
    }

    /// <summary>
    /// Hides the mask once every request has finished.
    /// </summary>
    public static void Hide()
    {
        count--;
        // Clamping to zero means an extra Hide cannot leave the count negative and delay hiding
        // after the next GetInstance.
        if (count <= 0)
        {
            loadingAPIMakeController.gameObject.SetActive(false);
            count = 0;
        }
    }
}
