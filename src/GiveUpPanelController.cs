/*
 * On start, adds one reward spirit entry to the reward table for each reward card ID in the global
 * battle data, initialising each with that ID and 80, then flags the table to reposition.
 */
using UnityEngine;

public class GiveUpPanelController : MonoBehaviour
{

    public UITable rewardTable;
    public GameObject spiritPrefab;

    void Start()
    {
        // Reward
        if (GlobalObjects.battleRelatedData.rewardCardIDs != null)
        {
            for (int i = 0; i < GlobalObjects.battleRelatedData.rewardCardIDs.Count; i++)
            {
                GameObject spirit = NGUITools.AddChild(this.rewardTable.gameObject, this.spiritPrefab);
                RewardSpiritController controller = spirit.GetComponent<RewardSpiritController>();
                controller.Init(GlobalObjects.battleRelatedData.rewardCardIDs[i], 80);
            }
            this.rewardTable.repositionNow = true;
        }
    }
}
