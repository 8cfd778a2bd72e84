using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Culls renderers that are outside a sphere around the active camera or outside its view frustum.
/// An optional orthographic child camera keeps near objects visible.
/// </summary>
public class ECL_CullingSphere : MonoBehaviour
{
    [Header("This should hold a root game object, e.g. _World or _Scene")]
    public Transform parentRootTransform = default(Transform);          //we need a parent root object e.g. World or Scene

    [Header("Objects with layers listed here will be culled (CHILDREN OF ROOT GAME OBJECT!)")]
    public LayerMask layerMask = _defaultMask;

    /// <summary>
    /// Bit 0 is layer 0, so only the Default layer is culled unless the Inspector mask is changed.
    /// </summary>
    private static int _defaultMask = 1 << 0; //cull objects using the default layer mask

    [Header("Objects with tags listed here will be culled (CHILDREN OF ROOT GAME OBJECT!)")]
    [Header("If this field is left empty, the default tag will be 'Untagged'")]
    public List<string> tagsToCull;   //cull objects with these tags

    [Header("This is the radius of the culling sphere")]
    public float cullingRadius = 30.0f;                 //culling sphere size

    [Header("Culling sphere height offset")]
    public float offsetY = 0.0f;                        //height offset for the culling sphere

    [Header("How often do you want the culling sphere to be refreshed")]
    public float cullingCheckRateInSeconds = 0.03f;

    [Header("Enable fading (Rendering mode: Transparent / Alpha blending shader required)")]
    public bool enableFading = false;

    [Header("Use orthographic camera (manual setup) to reduce near shadow clipping?")]
    public bool useOrthoCamera = true;

    [Header("Fade-In speed")]
    public float fadingInSpeed = 2.0f;

    [Header("Fade-Out speed")]
    public float fadingOutSpeed = 5.0f;

    [Header("Disable game object instead of renderer?")]
    public bool disableGameObject = false;

    [Header("If you want to use culling with multiple cameras, this needs to be checked")]
    public bool useAdditionalCameras = false;

    [Header("This should hold all additional cameras that you want to use")]
    public List<Camera> additionalCamera;

    private Renderer[] children;
    private HashSet<Renderer> renderObjects;                                //use Set data type to avoid duplicate objects
    private Transform thisTransform;
    private Camera mainCamera;                                              //store main camera
    private Plane[] frustumPlanes;                                          //store frustum
    /// <summary>
    /// -1 means the main camera is active. A value from 0 up indexes additionalCamera.
    /// </summary>
    private int activeCameraID = -1;                                        //store active camera ID
    private Camera activeCamera;                                            //store active camera
    private Camera orthoCamera;                                             //store active orthographic camera
    private Plane[] frustumPlanesOrtho;                                     //store orthographic frustum

    void ForceQuit()
    {
        Application.Quit(); //force quits the running executable
    }

    void Start()
    {
        //we need to add this script to the main camera, if it's not added on the main camera, report error and force quit
        thisTransform = this.transform;

        mainCamera = GetComponent<Camera>(); //add to main camera
        renderObjects = new HashSet<Renderer>();

        if (!mainCamera)
        {
            Debug.LogError("You need to add this script to your MAIN CAMERA! \nIf you are not sure on how to set this up, pleaser refer to the manual!", this);
            ForceQuit();
        }

        // The orthographic camera must be child 0 of this camera, and ResetCameras and
        // SetActiveCamera fetch it again from that same index.
        if (useOrthoCamera)
        {
            if (thisTransform.childCount > 0)
            {
                orthoCamera = thisTransform.GetChild(0).GetComponent<Camera>(); //something is really odd with unity camera culling matrix so I can't use perspective cameras
                                                                                //with different FOV, so I need to use an additional camera to solve shadow issue up close
            }

            if (!orthoCamera)
            {
                Debug.LogError("You need to create an orthogonal camera and make it first child of MAIN CAMERA! \nIf you are not sure on how to set this up, pleaser refer to the manual!", this);
                ForceQuit();
                return; // Quit does nothing in the editor: no culling runs without the camera
            }
        }

        // This only logs. ResetCameras and camera switching still run with the empty list.
        if (useAdditionalCameras && additionalCamera.Count == 0)
        {
            Debug.LogError("Use Additional Cameras is enabled but no additional camera was found in the list!", this);
        }

        // Camera switching starts from the main camera. ResetCameras must run after mainCamera and
        // orthoCamera are assigned.
        activeCameraID = -1;

        ResetCameras();

        //we need to find the parent root transform for register
        Transform parentRoot = parentRootTransform;

        //if it's not in the hierarchy, report error and force quit
        if (!parentRoot)
        {
            Debug.LogError("Parent Root Transform is missing! \n This field needs a root game object from your hierarchy, e.g. _World or _Scene", this);
            ForceQuit();
        }

        //if the tag is not set, set it to default
        if (tagsToCull.Count == 0)
        {
            tagsToCull = new List<string>(new string[] { "Untagged" });
        }

        //retrieve all renderers that are childrens and grandchildrens
        if (parentRoot && parentRoot.childCount > 0)
        {
            // This list includes the root and every descendant, and each one is searched again for
            // renderers below it. The HashSet drops the repeats.
            Transform[] parent = parentRoot.gameObject.GetComponentsInChildren<Transform>();
            for (int x = 0; x < parent.Length; x++)
            {
                if (parent[x])
                {
                    children = parent[x].gameObject.GetComponentsInChildren<Renderer>();
                    for (int y = 0; y < children.Length; y++)
                    {
                        RegisterObject(children[y]);
                    }
                }
            }
        }

        //refresh rate to even up garbage collection
        InvokeRepeating("UpdateCull", 0, cullingCheckRateInSeconds);
    }

    void UpdateCull()
    {
        // The planes are rebuilt on every pass so they follow the active camera after a switch.
        frustumPlanes = GeometryUtility.CalculateFrustumPlanes(activeCamera);
        if (useOrthoCamera)
        {
            frustumPlanesOrtho = GeometryUtility.CalculateFrustumPlanes(orthoCamera);
        }

        Vector3 offset = new Vector3(0.0f, offsetY, 0.0f);

        // Comparing squared distances avoids a square root. A radius of 30 gives 900.
        float r = cullingRadius * cullingRadius;
        bool normalCameraVisible = false;
        bool orthoCameraVisible = false;

        foreach (Renderer obj in renderObjects)
        {
            if (obj)
            {
                ECL_FadeManager fader = obj.GetComponent<ECL_FadeManager>();
                // The bounds are world-space, so the test follows moving objects.
                normalCameraVisible = TestPlanesAABB(frustumPlanes, obj.bounds);
                if (useOrthoCamera)
                {
                    orthoCameraVisible = TestPlanesAABB(frustumPlanesOrtho, obj.bounds);
                }


                //if the renderer is within the camera field of view, turn it on, otherwise turn it off
                if ((((obj.bounds.SqrDistance(activeCamera.transform.position + offset) < r) && (normalCameraVisible != false))) || (orthoCameraVisible))
                {
                    // The object is reactivated before fading, because a fader on an inactive
                    // object gets no Update calls.
                    if (disableGameObject)
                    {
                        obj.gameObject.SetActive(true);
                    }

                    if (enableFading)
                    {
                        fader.fadingInSpeed = this.fadingInSpeed;
                        fader.SetVisible();
                    }
                    else
                    {
                        fader.SetVisibleImmediately();
                    }
                }
                else
                {
                    if (enableFading)
                    {
                        fader.fadingOutSpeed = this.fadingOutSpeed;
                        fader.SetInvisible();
                    }
                    else
                    {
                        fader.SetInvisibleImmediately();
                    }

                    // While a fade-out is still running the object stays active. It is deactivated
                    // once the fader reports invisible, or at once without fading.
                    if (disableGameObject)
                    {
                        if (!enableFading || !fader.isVisible) //so fadings still works without being culled
                        {
                            obj.gameObject.SetActive(false);
                        }
                        else
                        {
                            obj.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
    }

    bool TestPlanesAABB(Plane[] plane, Bounds bounds)
    {
        return GeometryUtility.TestPlanesAABB(plane, bounds);
    }

    public void RegisterObject(Renderer r)
    {
        if (r)
        {
            for (int x = 0; x < tagsToCull.Count; x++)
            {
                // 1 << layer turns the layer index into its bit in the mask. The final r check
                // comes after r has already been dereferenced.
                if (r.CompareTag(tagsToCull[x]) && (((1 << r.gameObject.layer) & layerMask) != 0) && r.GetComponent<Renderer>().material.HasProperty("_Color") && r)
                {
                    renderObjects.Add(r);

                    ECL_FadeManager fader = r.GetComponent<ECL_FadeManager>();

                    if (!fader)
                    {
                        fader = r.gameObject.AddComponent<ECL_FadeManager>();
                    }

                    fader.fadingInSpeed = this.fadingInSpeed;
                    fader.fadingOutSpeed = this.fadingOutSpeed;

                    if (enableFading)
                    {
                        fader.SetVisible();
                    }
                    else
                    {
                        r.enabled = false;
                    }
                }
            } //end for
        }//end if
    }

    /// <summary>
    /// Removes in a second loop, because changing a HashSet while enumerating it throws.
    /// </summary>
    public void UnregisterObject(Renderer r)
    {
        List<Renderer> tempR = new List<Renderer>();

        foreach (Renderer a in renderObjects)
        {
            if (a == r)
            {
                tempR.Add(a);
            }
        }

        for (int x = 0; x < tempR.Count; x++)
        {
            renderObjects.Remove(tempR[x]);
        }
    }

    //enable / disable additional camera(s)
    public void ResetCameras()
    {
        if (useAdditionalCameras)
        {
            foreach (Camera cam in additionalCamera)
            {
                cam.enabled = false;
                cam.transform.GetChild(0).GetComponent<Camera>().enabled = false;
            }
        }

        mainCamera.enabled = true;
        activeCamera = mainCamera;
        // Re-fetches the ortho camera from the main camera's child 0 only if one was already
        // found.
        if (useOrthoCamera && orthoCamera)
        {
            orthoCamera = mainCamera.transform.GetChild(0).GetComponent<Camera>();
            orthoCamera.enabled = true;
        }
    }

    /// <summary>
    /// Moves through main, 0, 1, and so on to the last camera, then back to main. Does nothing
    /// unless useAdditionalCameras is set.
    /// </summary>
    public void SwitchActiveCamera()
    {
        if (useAdditionalCameras)
        {
            activeCameraID++;
            SetActiveCamera(activeCameraID);
        }
    }

    /// <summary>
    /// Works from the stored activeCameraID field, not from the cameraID argument.
    /// </summary>
    public void SetActiveCamera(int cameraID)
    {
        if (useAdditionalCameras)
        {
            // Past the end of the list, the index wraps back to the main camera.
            if (activeCameraID > additionalCamera.Count - 1)
            {
                activeCameraID = -1;
            }

            if (activeCameraID == -1)
            {
                ResetCameras();
            }
            else if (activeCameraID >= 0)
            {
                if (activeCameraID == 0)
                {
                    mainCamera.enabled = false;
                    if (useOrthoCamera)
                        orthoCamera.enabled = false;
                    additionalCamera[activeCameraID].enabled = true;
                    additionalCamera[activeCameraID].transform.GetChild(0).GetComponent<Camera>().enabled = true;
                }
                else
                {
                    // Assumes the previous active camera is the one just before this index, which
                    // holds when stepping by one with SwitchActiveCamera.
                    additionalCamera[activeCameraID - 1].enabled = false;
                    additionalCamera[activeCameraID - 1].transform.GetChild(0).GetComponent<Camera>().enabled = false;
                    additionalCamera[activeCameraID].enabled = true;
                    additionalCamera[activeCameraID].transform.GetChild(0).GetComponent<Camera>().enabled = true;
                }

                //active camera is now the one on the list
                activeCamera = additionalCamera[activeCameraID];
                // The ortho planes in UpdateCull then come from the new camera's child 0.
                if (useOrthoCamera)
                {
                    //update ortho camera
                    orthoCamera = activeCamera.transform.GetChild(0).GetComponent<Camera>();
                }
            }
        }
    }

    /// <summary>
    /// With additional cameras off, the main camera is returned even though activeCamera is also
    /// the main camera after ResetCameras.
    /// </summary>
    public Camera GetActiveCamera()
    {
        if (useAdditionalCameras)
        {
            return activeCamera;
        }
        else
        {
            return mainCamera;
        }
    }

    public int GetActiveCameraID()
    {
        return activeCameraID;
    }

    private void DrawFrustum(Camera cam)
    {
        Vector3[] nearCorners = new Vector3[4]; //Approx'd nearplane corners
        Vector3[] farCorners = new Vector3[4]; //Approx'd farplane corners
        Plane[] camPlanes = GeometryUtility.CalculateFrustumPlanes(cam); //get planes from matrix
        // CalculateFrustumPlanes returns left, right, bottom, top, near, far. Swapping 1 and 2
        // gives left, bottom, right, top, so planes i and i+1 are neighbours going around the
        // frustum.
        Plane temp = camPlanes[1]; camPlanes[1] = camPlanes[2]; camPlanes[2] = temp; //swap [1] and [2] so the order is better for the loop

        for (int i = 0; i < 4; i++)
        {
            nearCorners[i] = Plane3Intersect(camPlanes[4], camPlanes[i], camPlanes[(i + 1) % 4]); //near corners on the created projection matrix
            farCorners[i] = Plane3Intersect(camPlanes[5], camPlanes[i], camPlanes[(i + 1) % 4]); //far corners on the created projection matrix
        }

        for (int i = 0; i < 4; i++)
        {
            Debug.DrawLine(nearCorners[i], nearCorners[(i + 1) % 4], Color.red, Time.deltaTime, false); //near corners on the created projection matrix
            Debug.DrawLine(farCorners[i], farCorners[(i + 1) % 4], Color.blue, Time.deltaTime, false);; //far corners on the created projection matrix
            Debug.DrawLine(nearCorners[i], farCorners[i], Color.yellow, Time.deltaTime, false);; //sides of the created projection matrix
        }
    }

    /// <summary>
    /// Solves for the point on all three planes, using the plane form n·x + d = 0. The divisor is
    /// zero when two planes are parallel.
    /// </summary>
    private Vector3 Plane3Intersect(Plane p1, Plane p2, Plane p3)
    { //get the intersection point of 3 planes
        return ((-p1.distance * Vector3.Cross(p2.normal, p3.normal)) +
                (-p2.distance * Vector3.Cross(p3.normal, p1.normal)) +
                (-p3.distance * Vector3.Cross(p1.normal, p2.normal))) /
                (Vector3.Dot(p1.normal, Vector3.Cross(p2.normal, p3.normal)));
    }
}
