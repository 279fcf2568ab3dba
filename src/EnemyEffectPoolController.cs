/*
 * Returns effect objects from an inspector-filled array by index, or null past its end.
 */
using UnityEngine;

public class EnemyEffectPoolController : MonoBehaviour
{

    public GameObject[] effectObject;

    public GameObject GetEffect(int id)
    {
        if (id < this.effectObject.Length)
        {
            return this.effectObject[id];
        }
        return null;
    }

}
