using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Culls sprites outside a circle around this object or outside the child camera's frustum. The
/// script goes on the player, not on the camera.
/// </summary>
public class ECL_CullingSphere2D : MonoBehaviour
{
    [Header("This should hold a root game object, e.g. _World or _Scene")]
    public Transform parentRootTransform = default(Transform);          //we need a parent root object e.g. World or Scene

    [Header("Objects with layers listed here will be culled (CHILDREN OF ROOT GAME OBJECT!)")]
    public LayerMask layerMask = _defaultMask;

    private static int _defaultMask = 1 << 0; //cull objects using the default layer mask

    /// <summary>
    /// If this list is not assigned in the Inspector, the Count check in Start throws.
    /// </summary>
    [Header("Objects with tags listed here will be culled (CHILDREN OF ROOT GAME OBJECT!)")]
    [Header("If this field is left empty, the default tag will be 'Untagged'")]
    public List<string> tagsToCull;   //cull objects with these tags

    [Header("This is the radius of the culling sphere")]
    public float cullingRadius = 30.0f;                 //culling sphere size

    [Header("How often do you want the culling circle to be refreshed")]
    public float cullingCheckRateInSeconds = 0.03f;

    [Header("Enable fading (Rendering mode: Transparent / Alpha blending shader required)")]
    public bool enableFading = true;

    [Header("Fade-In speed")]
    public float fadingInSpeed = 2.0f;

    [Header("Fade-Out speed")]
    public float fadingOutSpeed = 5.0f;

    [Header("Disable game object instead of renderer?")]
    public bool disableGameObject = false;

    [Header("Field of view")]
    [Range(0.0f, 180.0f)]
    public float fov = 60.0f;

    private SpriteRenderer[] children;
    private HashSet<SpriteRenderer> renderObjects;                                //use Set data type to avoid duplicate objects
    private Transform thisTransform;
    private Camera camera2D;
    private Plane[] frustumPlanes;                                          //store frustum

    void ForceQuit()
    {
        Application.Quit(); //force quits the running executable
    }

    void Start()
    {
        //we need to find on the player sprite, so get component in children
        thisTransform = this.transform;

        // Finds the first camera on this object or its children, and that camera sets the frustum.
        camera2D = thisTransform.GetComponentInChildren<Camera>();
        renderObjects = new HashSet<SpriteRenderer>();

        if (!camera2D)
        {
            Debug.LogError("You need to add this script to your 2D PLAYER/SPRITE (NOT MAIN CAMERA)! \nIf you are not sure on how to set this up, pleaser refer to the manual!", this);
            ForceQuit();
            return; // Quit does nothing in the editor: no culling runs without the camera
        }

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
            // This list includes the root and every descendant, and each is searched again. The
            // HashSet drops the repeats.
            Transform[] parent = parentRoot.gameObject.GetComponentsInChildren<Transform>();
            for (int x = 0; x < parent.Length; x++)
            {
                if (parent[x])
                {
                    children = parent[x].gameObject.GetComponentsInChildren<SpriteRenderer>();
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
        //update field of view
        camera2D.fieldOfView = Mathf.Clamp(this.fov, 0.0f, 180.0f);
        frustumPlanes = GeometryUtility.CalculateFrustumPlanes(camera2D);

        foreach (SpriteRenderer r in renderObjects)
        {
            if (r)
            {
                ECL_FadeManager fader = r.GetComponent<ECL_FadeManager>();

                //if the renderer is within the camera field of view, turn it on, otherwise turn it off
                if (r.bounds.SqrDistance(thisTransform.position) < (cullingRadius * cullingRadius) && GeometryUtility.TestPlanesAABB(frustumPlanes, r.bounds))
                {
                    // The object is reactivated before fading, because a fader on an inactive
                    // object gets no Update calls.
                    if (disableGameObject)
                    {
                        r.gameObject.SetActive(true);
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

                    // With fading on, the object is deactivated only after the fade-out finishes.
                    if (disableGameObject)
                    {
                        if (enableFading)
                        {
                            if (!fader.isVisible)
                            {
                                r.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            r.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a sprite only if its tag, layer and _Color property all match. The set keeps one entry
    /// per sprite.
    /// </summary>
    public void RegisterObject(SpriteRenderer sr)
    {
        if (sr)
        {
            for (int x = 0; x < tagsToCull.Count; x++)
            {
                if (sr.CompareTag(tagsToCull[x]) && (((1 << sr.gameObject.layer) & layerMask) != 0) && sr.GetComponent<SpriteRenderer>().material.HasProperty("_Color"))
                {
                    if (sr)
                    {
                        renderObjects.Add(sr);

                        ECL_FadeManager fader = sr.GetComponent<ECL_FadeManager>();

                        if (!fader)
                        {
                            fader = sr.gameObject.AddComponent<ECL_FadeManager>();
                        }

                        fader.fadingInSpeed = this.fadingInSpeed;
                        fader.fadingOutSpeed = this.fadingOutSpeed;

                        if (enableFading)
                        {
                            fader.SetVisible();
                        }
                        else
                        {
                            sr.enabled = false;
                        }
                    }
                }
            } //end for
        }//end if
    }

    /// <summary>
    /// Removes in a second loop, because changing a HashSet while enumerating it throws.
    /// </summary>
    public void UnregisterObject(SpriteRenderer sr)
    {
        List<SpriteRenderer> tempSpr = new List<SpriteRenderer>();

        foreach (SpriteRenderer a in renderObjects)
        {
            if (a == sr)
            {
                tempSpr.Add(a);
            }
        }

        foreach (SpriteRenderer a in tempSpr)
        {
            renderObjects.Remove(a);
        }
    }


    private void DrawFrustum(Camera cam)
    {
        Vector3[] nearCorners = new Vector3[4]; //Approx'd nearplane corners
        Vector3[] farCorners = new Vector3[4]; //Approx'd farplane corners
        Plane[] camPlanes = GeometryUtility.CalculateFrustumPlanes(cam); //get planes from matrix
        // This reorders the planes to left, bottom, right, top, so neighbouring indices meet at a
        // frustum edge.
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
    /// The divisor is zero when two of the planes are parallel.
    /// </summary>
    private Vector3 Plane3Intersect(Plane p1, Plane p2, Plane p3)
    { //get the intersection point of 3 planes
        return ((-p1.distance * Vector3.Cross(p2.normal, p3.normal)) +
                (-p2.distance * Vector3.Cross(p3.normal, p1.normal)) +
                (-p3.distance * Vector3.Cross(p1.normal, p2.normal))) /
                (Vector3.Dot(p1.normal, Vector3.Cross(p2.normal, p3.normal)));
    }
}
