/*
 * Activates each object in rankList whose name equals the given Spirit.Rank value's ToString()
 * text and deactivates all the others.
 */
using UnityEngine;
using System.Collections.Generic;

public class FxRankControl : MonoBehaviour {
    public List<GameObject> rankList;

    /// <summary>
    /// Shows the rank.
    /// </summary>
    public void ShowRank(Spirit.Rank rank) {
        for (int i = 0; i < rankList.Count; i++) {
            if (rankList[i].name == rank.ToString()) {
                rankList[i].SetActive(true);
            } else {
                rankList[i].SetActive(false);
            }
        }
    }
}
