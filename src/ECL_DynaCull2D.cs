/*
 * Registers every SpriteRenderer under this object, including inactive ones, with the main
 * camera's ECL_CullingBox2D in Awake, and unregisters them when the object is destroyed.
 * Registration happens only if the box exists and is enabled at Awake.
 */
using UnityEngine;

public class ECL_DynaCull2D : MonoBehaviour
{

    SpriteRenderer[] spr2D;
    ECL_CullingBox2D cullingBox2D;
    bool registered;

    void Awake()
    {
        cullingBox2D = Camera.main.GetComponent<ECL_CullingBox2D>();
        spr2D = this.GetComponentsInChildren<SpriteRenderer>(true);

        if (cullingBox2D && cullingBox2D.enabled)
        {
            foreach (SpriteRenderer sr in spr2D)
            {
                cullingBox2D.RegisterObject(sr);
            }
            // OnDestroy checks this flag so that it removes only what was added.
            registered = true;

        }

    }

    void OnDestroy()
    {
        // Unregisters what Awake registered, even while the culling box is disabled.
        if (registered && cullingBox2D)
        {
            foreach (SpriteRenderer sr in spr2D)
            {
                cullingBox2D.UnregisterObject(sr);
            }
        }
    }

    void Update()
    {

    }
}
