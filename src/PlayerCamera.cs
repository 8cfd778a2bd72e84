/*
 * Follows a target from behind with damped yaw and height. When something on layerToTransparent
 * lies within 5 units toward the target, it eases distance and height to fixed values, then eases
 * back after two clear seconds.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
    private float rotationDamping = 5.0f;
    private float heightDamping = 5.0f;
    public Transform target;
    public float distance;
    public float height;
    float distanceWhenInterceed;
    float targetHeightWhenInterceed;
    float startTargetHeight;
    float startDistance;
    bool resetCamera;
    bool moveUpCamera;
    public LayerMask layerToTransparent;
    bool cameraIsInterceeding = false;
    float resetCameraTimer = 0f;
    void Start()
    {
        // The inspector distance and height are kept as the view to return to. The obstructed view
        // uses a fixed distance of 13.6 and height of 4.
        startTargetHeight = height;
        startDistance = distance;
        targetHeightWhenInterceed = 4f;
        distanceWhenInterceed = 13.6f;
    }

    void LateUpdate()
    {
        if (!target)
            return;

        // Built from last frame's camera position, before this frame's move.
        Ray ray = new Ray(transform.position, (target.transform.position - transform.position).normalized);
        if (!cameraIsInterceeding)
        {
            // Near the obstructed view and unobstructed, two seconds must pass before the reset
            // starts; any obstructed frame zeroes the timer.
            if (Mathf.Abs(distance - distanceWhenInterceed) <= 1f && Mathf.Abs(height - targetHeightWhenInterceed) <= 1f)
            {
                resetCameraTimer += Time.deltaTime;
                if (resetCameraTimer >= 2f)
                {
                    resetCamera = true;
                }
            }
        }
        else
        {
            // Move-up starts only from near the start view, which sets it off when an obstruction
            // appears.
            if (Mathf.Abs(distance - startDistance) <= 1f && Mathf.Abs(height - startTargetHeight) <= 1f)
            {
                moveUpCamera = true;
            }
            resetCameraTimer = 0f;
        }
    

        if (resetCamera)
        {
            ResetCamera();
            if (Mathf.Abs(distance - startDistance) <= 1f && Mathf.Abs(height - startTargetHeight) <= 1f)
            {
                resetCameraTimer = 0f;
                resetCamera = false;
                cameraIsInterceeding = false;
            }
        }


        if (moveUpCamera)
        {
            MoveUpCamera();
            if (Mathf.Abs(distance - distanceWhenInterceed) <= 1f && Mathf.Abs(height - targetHeightWhenInterceed) <= 1f)
            {
                moveUpCamera = false;
                cameraIsInterceeding = false;
                resetCameraTimer = 0f;
                resetCamera = false;
            }
        }

        var wantedRotationAngle = target.eulerAngles.y;
        var wantedHeight = target.position.y + height;

        var currentRotationAngle = transform.eulerAngles.y;
        var currentHeight = transform.position.y;

        // t = 5 * deltaTime. At 60 fps each frame covers about 8% of the remaining yaw and height
        // gap.
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        var currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        // Placed distance units behind the target along the damped yaw, then set to the damped
        // height.
        transform.position = target.position;
        transform.position -= currentRotation * Vector3.forward * distance;
        transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);
        transform.LookAt(target);
        RaycastHit hit;
        // The result drives next frame's move-up or reset choice.
        if (Physics.Raycast(ray, out hit, 5, layerToTransparent))
        {
            cameraIsInterceeding = true;
        }
        else
        {
            cameraIsInterceeding = false;
        }
    }

    void MoveUpCamera()
    {
        // The approach is exponential, so LateUpdate ends it once within 1 unit instead of waiting
        // for equality.
        height = Mathf.Lerp(height, targetHeightWhenInterceed, 5f * Time.deltaTime);
        distance = Mathf.Lerp(distance, distanceWhenInterceed, 5f * Time.deltaTime);
    }

    void ResetCamera()
    {
        height = Mathf.Lerp(height, startTargetHeight, 5f * Time.deltaTime);
        distance = Mathf.Lerp(distance, startDistance, 5f * Time.deltaTime);
    }

}
