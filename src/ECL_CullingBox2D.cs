using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Culls sprites under a root transform by their x distance from the camera against cullingRadius,
/// fading or disabling them through ECL_FadeManager. Must sit on a camera.
/// </summary>
public class ECL_CullingBox2D : MonoBehaviour
{
    [Header("This should hold a root game object, e.g. _World or _Scene")]
    public Transform parentRootTransform = default(Transform); //we need a parent root object e.g. World or Scene

    [Header("Objects with layers listed here will be culled (CHILDREN OF ROOT GAME OBJECT!)")]
    public LayerMask layerMask = _defaultMask;

    /// <summary>
    /// Bit 0 is layer 0, so only the Default layer is culled unless the Inspector mask is changed.
    /// </summary>
    private static int _defaultMask = 1 << 0; //cull objects using the default layer mask

    [Header("Objects with tags listed here will be culled (CHILDREN OF ROOT GAME OBJECT!)")]
    [Header("If this field is left empty, the default tag will be 'Untagged'")]
    public List<string> tagsToCull = new List<string>(); //cull objects with these tags

    [Header("This is the distance AWAY FROM THE CAMERA. e.g. 30 = everything 30 units away from the camera (NO LARGER THAN FAR CLIPPING PLANE!)")]
    public float cullingRadius = 30.0f; //culling box size, modify with respect to FOV

    [Header("How often do you want the culling box to be refreshed")]
    public float cullingCheckRateInSeconds = 0.03f;

    [Header("Enable fading (Rendering mode: Transparent / Alpha blending shader required)")]
    public bool enableFading = true;

    [Header("Fade-In speed")]
    public float fadingInSpeed = 2.0f;

    [Header("Fade-Out speed")]
    public float fadingOutSpeed = 5.0f;

    [Header("Disable game object instead of renderer?")]
    public bool disableGameObject = false;

    private SpriteRenderer[] children;
    private HashSet<SpriteRenderer> renderObjects;             //use Set data type to avoid duplicate objects
    private Transform thisTransform;
    private Camera cam;                 //store main camera

    /// <summary>
    /// Application.Quit does nothing in the editor, so Start carries on after logging the error.
    /// </summary>
    void ForceQuit()
    {
        Application.Quit(); //force quits the running executable
    }

    void Start()
    {
        //we need to add this script to the main camera, if it's not added on the main camera, report error and force quit
        thisTransform = this.transform;

        cam = GetComponent<Camera>();
        renderObjects = new HashSet<SpriteRenderer>();

        // Execution continues past this check in the editor, so later code can still see a null
        // camera.
        if (!cam)
        {
            Debug.LogError("You need to add this script to your CAMERA! \nIf you are not sure on how to set this up, pleaser refer to the manual!", this);
            ForceQuit();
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
            // This list includes the root and every descendant, and each one is searched again for
            // sprites below it. A sprite at depth d is offered d+1 times; the HashSet keeps only
            // one copy.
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

    /// <summary>
    /// Shows an object when its x is less than cullingRadius from the camera's, either side: with a
    /// radius of 30 and the camera at x = 0, x = 29 or -29 shows and x = 30 or -30 hides. The offset
    /// vector is never used.
    /// </summary>
    void UpdateCull()
    {
        Vector3 offset = new Vector3(0.0f, cullingRadius, 0.0f);

        foreach (SpriteRenderer r in renderObjects)
        {
            if (r)
            {
                // Every registered sprite gets a fader in RegisterObject, so this lookup assumes
                // registration went through that path.
                ECL_FadeManager fader = r.GetComponent<ECL_FadeManager>();
                //if the renderer is within the camera field of view, turn it on, otherwise turn it off
                if (cullingRadius > Mathf.Abs(r.transform.position.x - thisTransform.position.x))
                {
                    // The object is reactivated before the fade starts, because a fader on an
                    // inactive object gets no Update calls.
                    if (disableGameObject)
                    {
                        r.gameObject.SetActive(true);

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
                            fader.fadingInSpeed = this.fadingInSpeed;
                            fader.SetVisible();
                        }
                        else
                        {
                            fader.SetVisibleImmediately();
                        }
                    }
                }
                else
                {
                    // With fading on, the object is deactivated only once the fader reports it
                    // invisible, so a fade-out already under way is not cut short.
                    if (disableGameObject)
                    {
                        if (enableFading)
                        {
                            fader.fadingOutSpeed = this.fadingOutSpeed;
                            fader.SetInvisible();
                            if (!fader.isVisible)
                            {
                                r.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            // Without fading, the object is switched off at once on the first
                            // out-of-range check.
                            r.gameObject.SetActive(false);
                            fader.SetInvisibleImmediately();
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
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a sprite only if its tag is in tagsToCull, its layer is in layerMask, and its material
    /// has _Color, which the fader needs for alpha. Calling it again for the same sprite re-runs
    /// the setup, but the set holds one entry.
    /// </summary>
    public void RegisterObject(SpriteRenderer r)
    {
        if (r)
        {
            for (int x = 0; x < tagsToCull.Count; x++)
            {
                // 1 << layer turns the layer index into its bit in the mask, for example layer 8
                // becomes 256.
                if (r.CompareTag(tagsToCull[x]) && (((1 << r.gameObject.layer) & layerMask) != 0) && r.GetComponent<SpriteRenderer>().material.HasProperty("_Color"))
                {
                    if (r)
                    {
                        renderObjects.Add(r);

                        ECL_FadeManager fader = r.GetComponent<ECL_FadeManager>();

                        if (!fader)
                        {
                            fader = r.gameObject.AddComponent<ECL_FadeManager>();
                        }

                        fader.fadingInSpeed = this.fadingInSpeed;
                        fader.fadingOutSpeed = this.fadingOutSpeed;

                        // With fading off the renderer starts hidden, and the next cull pass turns
                        // it back on when it is in range.
                        if (enableFading)
                        {
                            fader.SetVisible();
                        }
                        else
                        {
                            r.enabled = false;
                        }
                    }
                }
            } //end for
        }//end if
    }

    /// <summary>
    /// Collects matches first and removes them afterwards, because changing a HashSet while
    /// enumerating it throws.
    /// </summary>
    public void UnregisterObject(SpriteRenderer r)
    {
        List<SpriteRenderer> tempSpr = new List<SpriteRenderer>();

        foreach (SpriteRenderer a in renderObjects)
        {
            if (a == r)
            {
                tempSpr.Add(a);
            }
        }

        foreach (SpriteRenderer a in tempSpr)
        {
            renderObjects.Remove(a);
        }
    }


}
