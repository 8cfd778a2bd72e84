/*
 * Adds gameplay behaviour to an RCC car. While the car is empty, Update deactivates it through
 * GameManager once the player is far enough away. While the player is in it, Update ejects the
 * player after the car has been tipped over for 3 seconds, and keeps nearby PUNHealth bodies
 * physical so they can be hit. OnCollisionEnter turns fast impacts into a push and lethal damage.
 * Awake caches the sibling components and registers for the "ActivateChilds" and
 * "DesactivateChilds" notifications.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(RCC_CarControllerV3))]
public class CarImpact : MonoBehaviour
{
    /// <summary>
    /// Scaled per hit by relative speed and deltaTime; for example, a relative speed of 10 at
    /// deltaTime 0.02 gives (100, 100, 100).
    /// </summary>
    public Vector3 Force = new Vector3(500, 500, 500);
    RCC_CarControllerV3 carController;
    Rigidbody rigidBody;
    RCC_EnterExitCar carEnterExit;
    /// <summary>
    /// Bodies within 7 units that this car made non-kinematic, so they can be made kinematic again
    /// once out of range.
    /// </summary>
    List<Rigidbody> zombiesDesactivated = new List<Rigidbody>();

    /// <summary>
    /// Counts seconds spent tipped over; it is reset only when the player is ejected.
    /// </summary>
    float resetTime;

    RCC_Settings RCCSettingsInstance;

    /// <summary>
    /// Looks up RCC_Settings.Instance on first use and then reuses it.
    /// </summary>
    RCC_Settings RCCSettings
    {
        get
        {
            if (RCCSettingsInstance == null) RCCSettingsInstance = RCC_Settings.Instance;
            return RCCSettingsInstance;
        }
    }   //	RCC Settings Instance.

    void Awake()
    {
        if (!GameData.Networked)
        {
            // Offline, the car's Photon sync component is switched off.
            GetComponent<RCC_PhotonNetwork>().enabled = false;
        }

        carController = GetComponent<RCC_CarControllerV3>();
        carEnterExit = GetComponent<RCC_EnterExitCar>();
        rigidBody = GetComponent<Rigidbody>();

        NotificationCenter.DefaultCenter.AddObserver(this, "ActivateChilds");
        NotificationCenter.DefaultCenter.AddObserver(this, "DesactivateChilds");
    }

    void Update()
    {
        if (!carEnterExit.isPlayerIn)
        {
            Vector3 mposition = transform.position;
            // Heights are zeroed so only horizontal distance counts; a car at (0,10,0) and a
            // player at (3,0,4) are 5 apart.
            mposition.y = 0;
            Vector3 pPosition = GameManager.current.Player.transform.position;
            pPosition.y = 0;
            float dist = Vector3.Distance(mposition, pPosition);

            if (dist > GameManager.current.DistanceToDesactivateCars)
            {
                GameManager.current.DesactivateCar(gameObject);
            }
        }

        if (carEnterExit.isPlayerIn)
        {
            //If the car stays tipped over for a while, the player is taken out of it.
            if (carController.speed < 5 && !GetComponent<Rigidbody>().isKinematic)
            {
                // This return leaves Update, so with autoReset on, the proximity handling below is
                // also skipped whenever the car is slow and non-kinematic.
                if (RCCSettings.autoReset) return;

                Vector3 rotTemp = transform.eulerAngles;

                // eulerAngles.z lies in [0,360), so z between 60 and 300 means a roll of over 60
                // degrees either way; a roll of -45 reads as 315 and does not count.
                if(rotTemp.z < 300f)
                {
                    if (transform.eulerAngles.z > 60)
                    {
                        resetTime += Time.deltaTime;
                        if (resetTime > 3)
                        {
                            // Same steps as ButtonWithNotification.ExitCar, run automatically.
                            GameManager.current.ActivateInputButtons();
                            GameManager.current.ExitCarBtImage.gameObject.SetActive(false);
                            GameManager.current.PlayerCar.GetComponent<RCC_EnterExitCar>().ExitCar();
                            GameManager.current.PlayerCar = null;
                            NotificationCenter.DefaultCenter.PostNotification(this, "DesactivateChilds");

                            if (GameData.Networked && GameManager.current.Player.photonView.isMine)
                            {
                                GameManager.current.Player.photonView.RPC("SetActiveThis", PhotonTargets.All, true);
                            }
                            resetTime = 0;
                        }
                    }
                }
            }

            Collider[] touchedColliders = Physics.OverlapSphere(transform.position, 7);
            List<Rigidbody> touchedElements = new List<Rigidbody>();

            foreach (Collider collider in touchedColliders)
            {
                Rigidbody rigid = collider.GetComponent<Rigidbody>();
                if (rigid)
                {
                    // Only bodies with PUNHealth are made non-kinematic and tracked.
                    if (rigid.GetComponent<PUNHealth>())
                    {
                        rigid.isKinematic = false;
                        touchedElements.Add(rigid);

                        if (!zombiesDesactivated.Contains(rigid))
                        {
                            zombiesDesactivated.Add(rigid);
                        }
                    }
                }
            }   //To mantain all elements activated that touches the character

            for (int j = 0; j < zombiesDesactivated.Count; j++)
            {
                if (!touchedElements.Contains(zombiesDesactivated[j]))
                {
                    // Dead characters stay non-kinematic when they leave the radius.
                    if (!zombiesDesactivated[j].GetComponent<PUNHealth>().isDead)
                    {
                        zombiesDesactivated[j].isKinematic = true;
                    }
                    zombiesDesactivated.Remove(zombiesDesactivated[j]);
                }
            }   //To desactivate comparing element list with element instanced and desactivate the ones that exits
        }
    }

    void OnCollisionEnter(Collision other)
    {
        // Hits count only while the car is drivable, above speed 30, and with a relative collision
        // speed above 2.5.
        if (carController.canControl)
        {
            if (carController.speed > 30)
            {
                if (other.relativeVelocity.magnitude > 2.5f)
                {
                    other.gameObject.SendMessage("CarImpact", gameObject, SendMessageOptions.DontRequireReceiver);
                    PUNHealth character = other.gameObject.GetComponent<PUNHealth>();
                    Rigidbody rigidBody = other.gameObject.GetComponent<Rigidbody>();

                    if (rigidBody)
                    {
                        if (rigidBody.isKinematic)
                        {
                            rigidBody.isKinematic = false;
                        }
                        rigidBody.AddForceAtPosition(Force * other.relativeVelocity.magnitude * Time.deltaTime, other.contacts[0].point);
                    }

                    if (character)
                    {
                        if (GameData.Networked)
                        {
                            // Networked damage is sent by RPC with the local player's ID; offline
                            // it is applied directly with ID 0. The amount is 10000 in both cases.
                            character.SendTakeDamageRPC(10000, other.contacts[0].point, other.contacts[0].normal, true, PhotonNetwork.player.ID);
                        }
                        else
                        {
                            character.TakeDamage(10000, other.contacts[0].point, other.contacts[0].normal, true, 0);
                        }

                        // The Animator is turned off so the hit character stops being driven by
                        // animation.
                        other.gameObject.GetComponent<Animator>().enabled = false;
                    }
                }
            }
        }
    }
}
