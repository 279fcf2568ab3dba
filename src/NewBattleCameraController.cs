/*
 * Each frame moves the object along local z by deltaZ times walkingSpeed units per second.
 */
using UnityEngine;

public class NewBattleCameraController : MonoBehaviour
{

    public float walkingSpeed;
    public float deltaZ;


    void Update()
    {
        this.transform.localPosition += new Vector3(0, 0, this.deltaZ * Time.deltaTime * this.walkingSpeed);
    }
}
