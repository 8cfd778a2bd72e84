/*
 * Tracks health for players and enemies and keeps damage, death and respawn in step across clients
 * through Photon RPCs. SendTakeDamageRPC broadcasts TakeDamage to every client, including those
 * that join later, and each client then subtracts the damage and may call Die. Die disables the
 * collider, locks vertical position, swaps a player's model for its ragdoll copy and sends OnDie.
 * Respawn and RespawnInstantly undo these steps, and ResetAll clears the state without moving the
 * object.
 */
using UnityEngine;
using System.Collections;

public class PUNHealth : Photon.PunBehaviour {

	public float currentHealth = 100;
	public float RespawnDelay = 3f;
	public bool TestTakeDamage;
	public GameObject[] Bloods;
	public GameObject[] SmallBloods;
	public GameObject BloodPrefab;
	private Animator animator;
	[HideInInspector]
	public float startCurrentHealth;

	[HideInInspector]
	public bool isDead;
	CapsuleCollider capsuleCollider;
	Rigidbody rigidBody;
	
	void Awake() {
		animator = GetComponent<Animator>();
		capsuleCollider = GetComponent<CapsuleCollider>();
		rigidBody = GetComponent<Rigidbody>();
	}

	void Start () {
		// Records the health set in the inspector (for example 100) so that respawns and ResetAll
		// can restore it.
		startCurrentHealth = currentHealth;
	}

	void Update () {
	}
	
	public void SendTakeDamageRPC(float damage, Vector3 hitPoint, Vector3 hitNormal, bool bigBlood = true, int playerKillerID = 0) {
		// Checks the local isDead flag before broadcasting, so hits on something already dead send
		// no RPC.
		if (isDead)
			return;

		// buffered as the respawns are, so a player joining later replays the deaths and the respawns in order
		photonView.RPC("TakeDamage", PhotonTargets.AllBuffered, damage, hitPoint, hitNormal, bigBlood, playerKillerID);
	}

	[PunRPC]
	public void TakeDamage(float damage, Vector3 hitPoint, Vector3 hitNormal, bool bigBlood = true, int playerKillerID = 0) {

		if (GameData.Networked) {
			// every client runs this call, so only the owner sends the blood to all
			if (photonView.isMine)
				photonView.RPC("NetworkedBlood", PhotonTargets.All, hitPoint, hitNormal, bigBlood);
			currentHealth -= damage;
			// The isDead check makes Die run only once per death, even when further damage drives
			// health lower.
			if (currentHealth <= 0 && !isDead) {
				Die(playerKillerID);
			}
		} else {
			GameObject blood = null;
			if (bigBlood) {
				// The loop does not stop early, so it picks the last inactive effect in the pool.
				// If every effect is active, no blood is shown.
				foreach (GameObject _blood in Bloods) {
					if (!_blood.activeInHierarchy) {
						blood = _blood	;
					}
				}
			} else {
				foreach (GameObject _blood in SmallBloods) {
					if (!_blood.activeInHierarchy) {
						blood = _blood;
					}
				}
			}
			// A hit point of Vector3.zero means no blood is placed. The rotation turns the
			// effect's up axis to face along the surface normal.
			if (blood && hitPoint != Vector3.zero) {
				// set position
				blood.transform.position = hitPoint;
				// set rotation to match the hitNormal quaternion
				blood.transform.rotation = Quaternion.FromToRotation(Vector3.up, hitNormal);
				// start blood particles
				blood.SetActive(true);
			}
			currentHealth -= damage;
			if (currentHealth <= 0 && !isDead) {
				Die(playerKillerID);
			}
		}
	}

	[PunRPC]
	void NetworkedBlood(Vector3 hitPoint, Vector3 hitNormal, bool bigBlood) {
		GameObject blood = null;
		if (bigBlood) {
			foreach (GameObject _blood in Bloods) {
				if (!_blood.activeInHierarchy) {
					blood = _blood	;
				}
			}
		} else {
			foreach (GameObject _blood in SmallBloods) {
				if (!_blood.activeInHierarchy) {
					blood = _blood;
				}
			}
		}
		if (blood && hitPoint != Vector3.zero) {
			// set position
			blood.transform.position = hitPoint;
			// set rotation to match the hitNormal quaternion
			blood.transform.rotation = Quaternion.FromToRotation(Vector3.up, hitNormal);
			// start blood particles
			blood.SetActive(true);
		}
	}

	void Die(int playerKillerID) {
		isDead = true;
		
		// short circuit attacks with closing colliders and constraints;
		capsuleCollider.enabled = false;
		// Replaces every constraint with only FreezePositionY. The respawn methods clear that bit
		// again and then restore freezeRotation.
		rigidBody.constraints = RigidbodyConstraints.FreezePositionY;

		PUNPlayer _player = GetComponent<PUNPlayer>();
		// if is player, do player stuffs
		if (_player) {
			_player.ragdollCopy.SetActive(true);
			_player.ragdollCopy.GetComponent<Animator>().enabled = false;
			_player.model.SetActive(false);
			_player.takeInput = false;

			// open respawn panel locally if this is photon me and im on networked mode, or im on local mode
			if (((GameData.Networked && photonView.isMine) || !GameData.Networked)) {
				GameManager.current.OpenPanelByName("Respawn");
			}
		} else {
			// turn off animator cause there's no ragodoll for non player gameObjects only
			animator.enabled = false;
		}

		// Passes the killer's ID to any OnDie handler on this object; a missing handler raises no
		// error.
		SendMessage("OnDie", playerKillerID, SendMessageOptions.DontRequireReceiver);
	}

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
		}
	}

	[PunRPC]
	IEnumerator SetActiveToFalse() {
		yield return new WaitForSeconds(RespawnDelay);
		gameObject.SetActive(false);
	}
	
	[PunRPC]
	public IEnumerator Respawn() {
		// Waits RespawnDelay seconds before undoing what Die did.
		yield return new WaitForSeconds(RespawnDelay);

		PUNPlayer punPlayerScript = GetComponent<PUNPlayer>();

		// disable ragdoll
		punPlayerScript.ragdollCopy.SetActive(false);

		// re enable animator on ragdoll copy
		punPlayerScript.ragdollCopy.GetComponent<Animator>().enabled = true;

		// show model
		punPlayerScript.model.SetActive(true);

		// renable animator
		animator.enabled = true;

		// reset states
		animator.Rebind();

		// respawn health reset
		currentHealth = startCurrentHealth;
		
		// Each client that runs this picks its own index. The integer Random.Range never reaches
		// SpawnPoints.Length.
		int randomSpawnPointIndex = Random.Range(0, GameManager.current.SpawnPoints.Length);

		// grab a random spawn point from the level
		transform.position = GameManager.current.SpawnPoints[randomSpawnPointIndex].position;

		// reenable capsule collider
		capsuleCollider.enabled = true;

		// turn on input to allow movement once again
		GetComponent<PUNPlayer>().takeInput = true;

		// unfreeze vertical position and freeze rotation
		rigidBody.constraints &= ~RigidbodyConstraints.FreezePositionY;
		rigidBody.freezeRotation = true;

		// set hes update for this player to update the animator run method
		if (!photonView.isMine) {
			// Sets Run only on copies this client does not own.
			animator.SetBool("Run", true);
		}

		isDead = false;

		SendMessage("OnRespawn", SendMessageOptions.DontRequireReceiver);
	}
	
	public void SendRPCRespawnInstantly() {
		// Buffered like the damage RPCs, so a client that joins later replays deaths and respawns
		// in the order they were sent.
		photonView.RPC("RespawnInstantly", PhotonTargets.AllBuffered);
	}

	public void SendRPCRespawn() {
		photonView.RPC("Respawn", PhotonTargets.AllBuffered);
	}

	[PunRPC]
	void RespawnInstantly() {
		PUNPlayer punPlayerScript = GetComponent<PUNPlayer>();

		// disable ragdoll, re enable its animator and show model, as Respawn does
		punPlayerScript.ragdollCopy.SetActive(false);
		punPlayerScript.ragdollCopy.GetComponent<Animator>().enabled = true;
		punPlayerScript.model.SetActive(true);

		// reset states
		animator.Rebind();

		// respawn health reset
		currentHealth = startCurrentHealth;
		
		int randomSpawnPointIndex = Random.Range(0, GameManager.current.SpawnPoints.Length);

		// grab a random spawn point from the level
		transform.position = GameManager.current.SpawnPoints[randomSpawnPointIndex].position;

		// reenable capsule collider
		capsuleCollider.enabled = true;

		// turn on input to allow movement once again
		GetComponent<PUNPlayer>().takeInput = true;

		// unfreeze vertical position and freeze rotation
		rigidBody.constraints &= ~RigidbodyConstraints.FreezePositionY;
		rigidBody.freezeRotation = true;

		isDead = false;

		SendMessage("OnRespawn", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Resets health, collider, constraints and the Dead animator flag without moving the object or
	/// changing its ragdoll or model.
	/// </summary>
	public void ResetAll() {
		animator.SetBool("Dead", false);

		// respawn health reset
		currentHealth = startCurrentHealth;

		// reenable capsule collider
		capsuleCollider.enabled = true;

		// unfreeze vertical position and freeze rotation
		rigidBody.constraints &= ~RigidbodyConstraints.FreezePositionY;
		rigidBody.freezeRotation = true;

		isDead = false;
	}
}
