/*
 * Spins the object every frame about the world axes, each at its own degrees-per-second speed, and
 * each axis can be switched off separately.
 */
using UnityEngine;

public class ObjectRotator : MonoBehaviour
{
    [Header("Rotationsgeschwindigkeit")]
    public float speedX = 30f;
    public float speedY = 45f;
    public float speedZ = 20f;

    [Header("Rotation aktivieren")]
    public bool rotateX = true;
    public bool rotateY = true;
    public bool rotateZ = true;

    void Update()
    {
        float x = rotateX ? speedX * Time.deltaTime : 0;
        float y = rotateY ? speedY * Time.deltaTime : 0;
        float z = rotateZ ? speedZ * Time.deltaTime : 0;

        // Space.World keeps the axes fixed instead of tilting them with the object's own rotation.
        transform.Rotate(x, y, z, Space.World);
    }
}
