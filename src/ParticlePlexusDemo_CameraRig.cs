/*
 * Turns a pivot transform from the horizontal and vertical input axes. Start records the pivot's
 * starting angles in signed form, then each Update shifts a clamped target rotation and eases the
 * pivot toward it. Pressing R sets the target back to the start.
 */
using UnityEngine;

public class ParticlePlexusDemo_CameraRig : MonoBehaviour {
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

        // GetAxis gives -1..1 and is added once per frame, so rotationSpeed is degrees per frame
        // at full input, not per second.
        rotationX *= rotationSpeed;
        rotationY *= rotationSpeed;

        targetRotation.y += rotationX;
        targetRotation.x += rotationY;
        targetRotation.x = Mathf.Clamp (targetRotation.x, -rotationLimit, rotationLimit);
        targetRotation.y = Mathf.Clamp (targetRotation.y, -rotationLimit, rotationLimit);
        Vector3 currentRotation = pivot.localEulerAngles;
        // LerpAngle crosses the 0/360 wrap the short way. At speed 4 and 60 fps, each frame closes
        // about 6.7% of the remaining gap.
        currentRotation.x = Mathf.LerpAngle (currentRotation.x, targetRotation.x, Time.deltaTime * rotationLerpSpeed);
        currentRotation.y = Mathf.LerpAngle (currentRotation.y, targetRotation.y, Time.deltaTime * rotationLerpSpeed);
        pivot.localEulerAngles = currentRotation;
    }
}
