/*
 * Every DesactivateEachSeconds seconds, turns this object's MeshRenderer off when the player is
 * farther than AtDistance and back on otherwise. The GameObject itself stays active. The player is
 * cached in Start, so GameManager.current.Player must exist by then.
 */
using UnityEngine;
using System.Collections.Generic;

public class DesactivateAtDistance : MonoBehaviour
{
    public List<GameObject> ObjectsToDesactivate = new List<GameObject>();
    float timer = 0;
    GameObject player;
    MeshRenderer meshRenderer;
    public float AtDistance = 100;
    public float DesactivateEachSeconds = 3;
    public float DesactivateEachPlayerWalkDistance = 5;

    void Start()
    {
        player =  GameManager.current.Player.gameObject;
        meshRenderer = GetComponent<MeshRenderer>();
    }

    void Update()
    {
        // The distance check runs once per interval, not every frame; with the default 3, changes
        // show up with up to 3 seconds' delay.
        timer += Time.deltaTime;
        if (timer >= DesactivateEachSeconds)
        {
            if (Vector3.Distance(player.transform.position, transform.position) > AtDistance)
            {
                meshRenderer.enabled = false;
            }
            else
            {
                meshRenderer.enabled = true;
            }

            timer = 0;
        }
    }
}
