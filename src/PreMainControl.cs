/*
 * Hides the first three town name labels on start. While nowScene is "Quests", it turns each label
 * every frame to face opposite the camera's forward direction, so the text faces the camera.
 * Update indexes townName by the length of citys.
 */
using UnityEngine;

public class PreMainControl : MonoBehaviour {

    public GameObject[] townName;
    public GameObject mainCamera;
    public CityItem[] citys;

	void Start () {
        DisableTownName();
	}

    private void DisableTownName() {
        townName[0].SetActive(false);
        townName[1].SetActive(false);
        townName[2].SetActive(false);
    }

    void Update()
    {
        if (GlobalObjects.nowScene == "Quests")
        {
            Vector3 newDirection = -mainCamera.transform.forward;
            for (int i = 0; i < citys.Length; i++)
            {
                townName[i].transform.rotation = Quaternion.LookRotation(newDirection);
            }
        }
    }
}
