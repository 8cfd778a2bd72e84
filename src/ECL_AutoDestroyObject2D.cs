/*
 * Destroys its own object destroyAfterSeconds after Start. Before that it removes its
 * SpriteRenderer from the main camera's ECL_CullingSphere2D set, so UpdateCull stops touching it.
 */
using UnityEngine;

public class ECL_AutoDestroyObject2D : MonoBehaviour
{
    ECL_CullingSphere2D cullingSphere2D;
    public float destroyAfterSeconds = 5.0f;

    // Use this for initialization
    void Start()
    {
        cullingSphere2D = Camera.main.GetComponent<ECL_CullingSphere2D>();
        Invoke("DestroyObject", destroyAfterSeconds);
    }

    // Update is called once per frame
    void Update()
    {

    }

    void DestroyObject()
    {
        SpriteRenderer r = GetComponent<SpriteRenderer>();

        if (r)
        {
            cullingSphere2D.UnregisterObject(r);
        }
        // The delay is one frame's deltaTime.
        Destroy(this.gameObject, Time.deltaTime);
    }
}
