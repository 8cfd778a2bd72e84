/*
 * Pressing O spawns spawnedObject at the world origin, registers its SpriteRenderer with the main
 * camera's ECL_CullingSphere2D and adds ECL_AutoDestroyObject2D, which later unregisters and
 * destroys it.
 */
using UnityEngine;

public class ECL_DynamicObjectSpawnTest2D : MonoBehaviour
{
    ECL_CullingSphere2D cullingSphere2D;
    public GameObject spawnedObject;

    // Use this for initialization
    void Start()
    {
        cullingSphere2D = Camera.main.GetComponent<ECL_CullingSphere2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.O))
        {
            SpawnObject();
        }
    }

    void SpawnObject()
    {
        // Without an enabled ECL_CullingSphere2D on the main camera, the key press spawns nothing.
        if (cullingSphere2D && cullingSphere2D.enabled)
        {
            GameObject spawn = Instantiate(spawnedObject, Vector3.zero, Quaternion.identity);
            SpriteRenderer r = spawn.GetComponent<SpriteRenderer>();

            // A spawn lacking a root SpriteRenderer is neither registered nor auto-destroyed.
            if (r)
            {
                cullingSphere2D.RegisterObject(r);
                spawn.AddComponent<ECL_AutoDestroyObject2D>();
            }
        }
    }
}
