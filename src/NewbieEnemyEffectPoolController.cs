/*
 * Holds effect objects; GetEffect returns one by index, or null past the end.
 */
using UnityEngine;

public class NewbieEnemyEffectPoolController : MonoBehaviour
{
	public GameObject[] effectObject;

	public GameObject GetEffect( int id )
	{
		if(id < effectObject.Length)
			return effectObject[id];

		return null;
	}



}
