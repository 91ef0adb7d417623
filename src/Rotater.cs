/*
 * Spins its transform every frame by RotationPerSecond, scaled by frame time.
 */
using UnityEngine;

public class Rotater : MonoBehaviour
{
    public Vector3 RotationPerSecond;

    void Update()
    {
        this.transform.Rotate(RotationPerSecond * Time.deltaTime);
    }
}
