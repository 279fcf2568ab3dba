using UnityEngine;

/// <summary>
/// The city panel of the QuestsCity scene, referenced by CityCore; nothing is called on it.
/// </summary>
public class CityPanelController : MonoBehaviour {
}
