/*
 * Makes a collectible item float above where it was placed, spin, and move into the player's
 * inventory when a player on foot touches it. OnTriggerEnter ignores items the local inventory
 * already holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pickup : Photon.PunBehaviour
{
    #region Inspector
    public float RotDegreesPerSecond = 3f;
    public float DistanceFloor = 1f;
    public float DelayToDessapear = 2f;
    #endregion

    Item item;
    float timer;
    private ParticleSystem particleSy;
    private Transform transformRef;


    void Awake()
    {
        transformRef = transform;
        item = GetComponent<Item>();
        particleSy = GetComponentInChildren<ParticleSystem>();
    }

    void OnEnable()
    {
        // Each enable raises it by DistanceFloor from where it was put, so OnDie's +2 becomes +3
        // with the default 1.
        transformRef.position = new Vector3(transform.position.x, transform.position.y + DistanceFloor, transform.position.z);
        particleSy.gameObject.SetActive(true);
    }

    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        base.OnPhotonInstantiate(info);
        name = name.Remove(name.IndexOf("(Clone)")); /// quitar clone del nombre del objeto instanciado 
    }

    void Update()
    {
        // Rotates a fixed amount per frame, so 3 degrees at 60 fps is 180 degrees a second.
        transformRef.Rotate(0, RotDegreesPerSecond, 0);
    }


    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // No pickup while GameManager has a PlayerCar set.
            if (!GameManager.current.PlayerCar)
            {
                foreach (var itemInInventory in GameManager.current.LocalPlayerInventory.ItemsInInventory)
                {
                    if (itemInInventory.Item.gameObject == gameObject)
                    {
                        return;
                    }
                }

                PlayerInventory pInventory = other.GetComponent<PlayerInventory>();
                if (!pInventory.CanPickupItem(item)) return; // full: it stays where it lies
                pInventory.AddItem(item);
                particleSy.gameObject.SetActive(false);
                // Turning off the object and this component stops further triggers.
                gameObject.SetActive(false);
                this.enabled = false;
            }
        }
    }

    [PunRPC]
    void DesactivatePickup()
    {
        gameObject.SetActive(false);
    }

}
