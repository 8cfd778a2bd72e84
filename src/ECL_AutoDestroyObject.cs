/*
 * Destroys its own object destroyAfterSeconds after Start. Before that it removes its Renderer
 * from the main camera's ECL_CullingSphere set, so UpdateCull stops fading it.
 */
using UnityEngine;

public class ECL_AutoDestroyObject : MonoBehaviour
{
    ECL_CullingSphere cullingSphere3D;
    public float destroyAfterSeconds = 5.0f;

    // Use this for initialization
    void Start()
    {
        cullingSphere3D = Camera.main.GetComponent<ECL_CullingSphere>();
        Invoke("DestroyObject", destroyAfterSeconds);
    }

    // Update is called once per frame
    void Update()
    {

    }

    void DestroyObject()
    {
        Renderer r = GetComponent<Renderer>();

        if (r)
        {
            cullingSphere3D.UnregisterObject(r);
        }

        // The delay is one frame's deltaTime rather than zero.
        Destroy(this.gameObject, Time.deltaTime);
    }
}
