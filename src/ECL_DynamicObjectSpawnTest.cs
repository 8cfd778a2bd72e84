/*
 * Pressing O spawns spawnedObject at the world origin, registers its Renderer with the main
 * camera's ECL_CullingSphere and adds ECL_AutoDestroyObject, which later unregisters and destroys
 * it.
 */
using UnityEngine;

public class ECL_DynamicObjectSpawnTest : MonoBehaviour
{
    ECL_CullingSphere cullingSphere3D;
    public GameObject spawnedObject;

    // Use this for initialization
    void Start()
    {
        cullingSphere3D = Camera.main.GetComponent<ECL_CullingSphere>();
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
        // With no enabled sphere on the main camera, nothing is spawned.
        if (cullingSphere3D && cullingSphere3D.enabled)
        {
            GameObject spawn = Instantiate(spawnedObject, Vector3.zero, Quaternion.identity);
            Renderer r = spawn.GetComponent<Renderer>();

            // A spawn without a root Renderer stays unregistered and is never auto-destroyed.
            if (r)
            {
                cullingSphere3D.RegisterObject(r);
                spawn.AddComponent<ECL_AutoDestroyObject>();
            }
        }
    }
}
