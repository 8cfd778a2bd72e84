/*
 * Keeps the camera behind and above a target in LateUpdate, which runs after the target has moved
 * for the frame. Each frame it eases its yaw toward the target's, places itself Distance back
 * along a camXAngle pitch and targetHeight up, and looks at a point targetHeight above the target
 * pivot. A short ray toward the target on the layerToTransparent layers sets cameraIsInterceeding.
 * The CameraReset region uses that flag to ease camXAngle, targetHeight and Distance between the
 * start values saved in Start and a fixed raised pose.
 */
using UnityEngine;

public class SmoothCameraFollow : MonoBehaviour
{
    public GameObject target;

    public float xOffset;

    /// <summary>
    /// Distance the camera from target object.
    /// </summary>
    [Tooltip ("Distance the camera from target object.")]
    public float Distance = 10.0f;

    /// <summary>
    /// Max distance the camera can be from target object.
    /// </summary>
    [Tooltip ("Max distance the camera can be from target object.")]
    public float maxDistance = 20.0f;

    /// <summary>
    /// Min distance the camera can be from target object.
    /// </summary>
    [Tooltip ("Min distance the camera can be from target object.")]
    public float minDistance = 3.0f;

    /// <summary>
    /// The speed the camera zooms in.
    /// </summary>
    [Tooltip ("The speed the camera zooms in.")]
    public float zoomSpeed = 20.0f;

    /// <summary>
    /// The amount from the target object pivot the camera should look at.
    /// </summary>
    [Tooltip ("The amount from the target object pivot the camera should look at.")]
    public float targetHeight = 2.0f;

    /// <summary>
    /// The speed at which  the camera rotates.
    /// </summary>
    [Tooltip ("The speed at which  the camera rotates.")]
    public float camRotationSpeed = 70.0f;

    /// <summary>
    /// How fast it should rotate to target angles.
    /// </summary>
    [Tooltip ("How fast it should rotate to target angles.")]
    public float rotationDamping = 3.0f;

    /// <summary>
    /// The camera x euler angle.
    /// </summary>
    [Tooltip ("The camera x euler angle.")]
    public float camXAngle = 15.0f;
    float maxCameraAngle = 90f;


    [Tooltip("Pick only from these layers.")]
    public LayerMask layerToTransparent;
    Ray shootRay;
    RaycastHit shootHit;
    Transform myTransform;
    Transform prevHit;
    float minCameraAngle;
    GameObject gameObjectFaded;
    Color prevColor;
    float timer;
    /// <summary>
    /// Private fields set in Start to 30.8, 13.6 and 4, giving the raised pose that MoveUpCamera
    /// eases toward.
    /// </summary>
    float camXAngleWhenInterceed;
    float distanceWhenInterceed;
    float targetHeightWhenInterceed;
    /// <summary>
    /// Inspector values captured in Start. ResetCamera eases back to these, and a reset ends once
    /// all three are within 1 of them.
    /// </summary>
    float startCamXAngle;
    float startTargetHeight;
    float startDistance;
    /// <summary>
    /// resetCamera and moveUpCamera select which easing runs each LateUpdate. When the CameraReset
    /// region reads cameraIsInterceeding, it still holds the previous frame's raycast result.
    /// </summary>
    bool resetCamera;
    bool moveUpCamera;
    bool cameraIsInterceeding;
    /// <summary>
    /// Seconds spent near the raised pose with no obstruction; two seconds of this start the reset.
    /// </summary>
    float resetCameraTimer;
    // Use this for initialization
    void Start ()
    {
        startCamXAngle = camXAngle;
        startTargetHeight = targetHeight;
        startDistance = Distance;

        camXAngleWhenInterceed = 30.8f;
        targetHeightWhenInterceed = 4f;
        distanceWhenInterceed = 13.6f;
        myTransform = transform;
        if (target != null)
        {
            myTransform.position = target.transform.position;
        }
        if (target == null)
        {
            Debug.LogWarning("No target added, please add target Game object ");
        }
    }
    void LateUpdate ()
    {
        if (target == null)
        {
            return;
        }
        // Built from the camera position left by the previous frame, before the camera is moved
        // below.
        Ray shootRay = new Ray(myTransform.position, (target.transform.position - myTransform.position).normalized);
        #region CameraReset
        // When unobstructed, time only accumulates while all three values stay within 1 of the
        // raised pose, and after two seconds the reset begins.
        if (cameraIsInterceeding == false)
        {

            if (Mathf.Abs(camXAngle - camXAngleWhenInterceed) <= 1f &&
                Mathf.Abs(Distance - distanceWhenInterceed) <= 1f &&
                Mathf.Abs(targetHeight - targetHeightWhenInterceed) <= 1f)
            {
                resetCameraTimer += Time.deltaTime;
                if(resetCameraTimer>=2f)
                {
                    resetCamera = true;
                }
            }
        }
        else
        {
            // When obstructed while still at the start pose, the camera begins to rise, and the
            // timer restarts so a later reset needs two fresh seconds.
            if (Mathf.Abs(camXAngle - startCamXAngle) <= 1f &&
                Mathf.Abs(Distance - startDistance) <= 1f &&
                Mathf.Abs(targetHeight - startTargetHeight) <= 1f)
            {
                moveUpCamera = true;
            }
            resetCameraTimer = 0f;
        }
        if (resetCamera)
        {
            ResetCamera();
            // Resetting stops once all three values are within 1 of their start values, for
            // example Distance 10.9 against 10.
            if (Mathf.Abs(camXAngle - startCamXAngle) <= 1f &&
                Mathf.Abs(Distance - startDistance) <= 1f &&
                Mathf.Abs(targetHeight - startTargetHeight) <= 1f)
            {
                resetCameraTimer = 0f;
                resetCamera = false;
                cameraIsInterceeding = false;
            }
        }
        if (moveUpCamera)
        {
            MoveUpCamera();
            if (Mathf.Abs(camXAngle - camXAngleWhenInterceed) <= 1f &&
                Mathf.Abs(Distance - distanceWhenInterceed) <= 1f &&
                Mathf.Abs(targetHeight - targetHeightWhenInterceed) <= 1f)
            {
                moveUpCamera = false;
                cameraIsInterceeding = false;
                resetCameraTimer = 0f;
                resetCamera = false;
            }
        }
        #endregion
        var targetRotationAngle = target.transform.eulerAngles.y;
        float currentRotationAngle = myTransform.eulerAngles.y;
        // LerpAngle takes the short way round, so going from 350 to 10 passes through 0 rather
        // than back through 180.
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, targetRotationAngle, rotationDamping * Time.deltaTime);

        Quaternion currentRotation = Quaternion.Euler(camXAngle, currentRotationAngle, 0f);

        myTransform.position = target.transform.position;
        // Camera = target − rotation·forward·Distance + targetHeight up. With pitch 15, Distance
        // 10 and targetHeight 2, the camera sits about 9.66 behind and 2.59 + 2 = 4.59 above the
        // target pivot.
        myTransform.position -= currentRotation * Vector3.forward * Distance + new Vector3(0f, -1f * targetHeight, 0f);

        Vector3 temp = target.transform.position;
        temp.y = temp.y + targetHeight;
        myTransform.LookAt(temp);
        RaycastHit hit;

        // Only hits within 5 units of the camera's previous position count; any hit sets the flag
        // and no hit clears it.
        if (Physics.Raycast(shootRay, out hit, 5,layerToTransparent))
        {
            cameraIsInterceeding = true;
            if (gameObjectFaded != hit.transform.gameObject && gameObjectFaded != null)
            { 
            }
            if (hit.transform.gameObject.GetComponent<MeshRenderer>() != null)
            {
            }


        }
        else
        {
            cameraIsInterceeding = false;
        }
    }
    void MoveUpCamera()
    {
        // Each frame closes 5·deltaTime of the remaining gap, about 8% at 60 fps, so camXAngle
        // going from 15 to 30.8 gets within 1 in roughly half a second.
        camXAngle = Mathf.Lerp(camXAngle, camXAngleWhenInterceed, 5f * Time.deltaTime);

        targetHeight = Mathf.Lerp(targetHeight, targetHeightWhenInterceed, 5f * Time.deltaTime);
        Distance = Mathf.Lerp(Distance, distanceWhenInterceed, 5f * Time.deltaTime);
    }
    void ResetCamera()
    {
        camXAngle = Mathf.Lerp(camXAngle, startCamXAngle, 5f * Time.deltaTime);

        targetHeight = Mathf.Lerp(targetHeight, startTargetHeight, 5f * Time.deltaTime);
        Distance = Mathf.Lerp(Distance, startDistance, 5f * Time.deltaTime);
    }
}
