/*
 * Orbits a pivot from the Horizontal and Vertical input axes. Input moves a target angle clamped
 * to plus or minus rotationLimit, the pivot eases toward it each frame, and R returns the target
 * to the starting angles.
 */
using UnityEngine;

public class ParticleForceFieldsDemo_CameraRig : MonoBehaviour {
    public Transform pivot;
    [Range (0, 90)] public float rotationLimit = 90;
    public float rotationSpeed = 2;
    public float rotationLerpSpeed = 4;

    Vector3 targetRotation;
    Vector3 startRotation;

    void Start () {
        startRotation = pivot.localEulerAngles;
        // localEulerAngles are 0..360; the limits are signed, so -10 must not read as 350.
        if (startRotation.x > 180) startRotation.x -= 360;
        if (startRotation.y > 180) startRotation.y -= 360;
        targetRotation = startRotation;
    }

    void Update () {
                float rotationX = Input.GetAxis ("Horizontal");
                float rotationY = Input.GetAxis ("Vertical");

        if (Input.GetKeyDown (KeyCode.R)) {
            targetRotation = startRotation;
        }

        rotationX *= rotationSpeed;
        rotationY *= rotationSpeed;

        // Horizontal input turns about Y and vertical input turns about X, by rotationSpeed
        // degrees per frame at full input, not scaled by time.
        targetRotation.y += rotationX;
        targetRotation.x += rotationY;
        targetRotation.x = Mathf.Clamp (targetRotation.x, -rotationLimit, rotationLimit);
        targetRotation.y = Mathf.Clamp (targetRotation.y, -rotationLimit, rotationLimit);
        Vector3 currentRotation = pivot.localEulerAngles;
        // LerpAngle takes the short way around, so a current 350 and a target -10 need no turn; at
        // 60 fps with speed 4, each frame covers about 7% of the remaining gap.
        currentRotation.x = Mathf.LerpAngle (currentRotation.x, targetRotation.x, Time.deltaTime * rotationLerpSpeed);
        currentRotation.y = Mathf.LerpAngle (currentRotation.y, targetRotation.y, Time.deltaTime * rotationLerpSpeed);
        pivot.localEulerAngles = currentRotation;
    }
}
