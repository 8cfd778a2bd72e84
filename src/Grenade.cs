/*
 * Implements a throwable explosive. It is held as a kinematic trigger, released into physics, and
 * after a delay it damages every health-bearing rigidbody in range, then cleans up once its sound
 * ends. Initialize must run first to supply the shared grenade list, hand base, throw force and
 * thrower. StartThrowing puts the grenade in the hand, and the Throw coroutine releases it, waits
 * and calls Explote. Explote sets hasExploted, which Update polls to detach the effect, remove the
 * inventory item and schedule destruction. In networked games the effect and sound replay on every
 * client through PUNExplote, and the pose is smoothed in OnPhotonSerializeView.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Grenade : Photon.PunBehaviour{

	/// <summary>
	/// When true, the grenade belongs to the local player. Throwing it clears its saved shop keys
	/// and UserData entries, cleanup removes it from the local inventory, and its kills are
	/// counted.
	/// </summary>
	public bool IsOfPlayer;
	[HideInInspector]
	public bool IsActive;

	/// <summary>
	/// Radius is both the OverlapSphere size in Explote and the distance at which damage falls to
	/// zero. ExploteAfter is the delay in seconds between Throw releasing the grenade and Explote.
	/// </summary>
	public float Radius = 2.5f;
	public float MaxDamage = 25;
	public float MaxExplosionForce = 100;
	public float ExploteAfter = 2;

	/// <summary>
	/// Pooled effects: Explote and PUNExplote activate the first inactive entry. Update indexes
	/// element 0 and unparents it before destruction so the effect outlives the grenade. The array
	/// therefore needs at least one element.
	/// </summary>
	public GameObject[] ExplosionEffects;

	public AudioSource AudioSource;
	public AudioClip ExplosionSound;
	public AudioClip ThrowSound;
	public AudioClip HitGroundSound;

	private Rigidbody rigidBody;
	private SphereCollider sphereCollider;

	private Vector3 startScale;
	/// <summary>
	/// Set at the end of Explote and cleared by Update when cleanup starts, so cleanup runs once
	/// per explosion.
	/// </summary>
	private bool hasExploted;

	/// <summary>
	/// Set on the first collision of any kind, so the ground-hit sound can play at most once.
	/// </summary>
	private bool hasColl;

	private List<Grenade> grenadeList;
	private Transform inventoryTransform;
	private Transform grenadeBase;
	private float throwForce;
	private GameObject thrower;

	/// <summary>
	/// Last pose received from the owner, used as the Lerp target on remote copies.
	/// </summary>
	private Vector3 correctPos;
	private Quaternion correctRot;

	[HideInInspector]
	public bool initialized;

	void Awake(){

		rigidBody = GetComponent<Rigidbody>();
		sphereCollider = GetComponent<SphereCollider>();

		if(GameData.Networked){
			startScale = transform.localScale;
		}
		else{
			startScale = transform.localScale;
		}
	}

	// Use this for initialization
	void Start () {
				
		// While held, the grenade is kinematic and a trigger, so it follows the hand without
		// physics pushing it or it pushing others; Throw reverses both.
		rigidBody.isKinematic = true;
		sphereCollider.isTrigger = true;
	}
	
	// Update is called once per frame
	void Update () {
		// Cleanup waits until the AudioSource has stopped so the explosion sound is not cut off,
		// or proceeds at once when there is no AudioSource. Destruction follows 5 seconds later.
		// The networked branch passes true so WaitToDestroy can use PhotonNetwork.Destroy.
		if (GameData.Networked) {
			if (hasExploted) {
				if (AudioSource) {
					if (!AudioSource.isPlaying) {
						IsActive = false;
						hasExploted = false;
						ExplosionEffects [0].transform.parent = null;
						StartCoroutine (WaitToDestroy (5, true));
						if (IsOfPlayer) {
							GameManager.current.LocalPlayerInventory.RemoveItem (this.GetComponent<Item>(), 1);
						}
					}
				} else {
					hasExploted = false;
					IsActive = false;
					ExplosionEffects [0].transform.parent = null;
					StartCoroutine (WaitToDestroy (5, true));
					if (IsOfPlayer) {
						GameManager.current.LocalPlayerInventory.RemoveItem (this.GetComponent<Item>(), 1);
					}
				}
			}
		} else {
			if (hasExploted) {
				if (AudioSource) {
					if (!AudioSource.isPlaying) {
						IsActive = false;
						hasExploted = false;
						ExplosionEffects [0].transform.parent = null;
						if (IsOfPlayer) {
							GameManager.current.LocalPlayerInventory.RemoveItem (this.GetComponent<Item>(), 1);
						}
						StartCoroutine (WaitToDestroy (5, false));
					}
				} else {
					hasExploted = false;
					IsActive = false;
					ExplosionEffects [0].transform.parent = null;
					if (IsOfPlayer) {
						GameManager.current.LocalPlayerInventory.RemoveItem (this.GetComponent<Item>(), 1);
					}
					StartCoroutine (WaitToDestroy (5, false));
				}
			}
		}
	}

	void OnEnable(){
		SceneManager.sceneLoaded += OnLevelFinishedLoading;
	}

	void OnDisable(){
		SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}

	/// <summary>
	/// For objects with ItemToLevel, the menu-sized scale is saved to menuScale and the grenade
	/// resets to unit scale. That unit scale becomes the startScale that StartThrowing restores.
	/// </summary>
	void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode){
		ItemToLevel itemtolevel = GetComponent<ItemToLevel>();
		if(itemtolevel){
			itemtolevel.menuScale = transform.localScale;
			transform.localScale = Vector3.one;
			startScale = transform.localScale;
		}
	}

	void OnCollisionEnter(Collision collision){
		// Only contact with a static object plays the ground-hit sound.
		if(!hasColl && collision.gameObject.isStatic){
			if (AudioSource && HitGroundSound)
				AudioSource.PlayOneShot (HitGroundSound);
		}
		hasColl = true;


	}
	public void StartThrowing(){
						
		// Does nothing while the thrower has a PUNPlayer whose GrenadeHasBeenThrowed is false. A
		// thrower without PUNPlayer always passes. Throw uses the same guard.
		if(thrower.GetComponent<PUNPlayer>() && !thrower.GetComponent<PUNPlayer>().GrenadeHasBeenThrowed)
			return;
		
		if(IsOfPlayer)
			GameManager.current.LocalPlayerInventory.usingItem = null;

		// Placing the grenade at zero offset under grenadeBase and restoring startScale keeps it
		// seated in the hand at its level size.
		transform.parent = grenadeBase;
		transform.localPosition = Vector3.zero;
		transform.localScale = startScale;
	}

	/// <summary>
	/// Returns the first element not active in the hierarchy, or null when all are active. For
	/// example, with effects [active, inactive, inactive] it returns the one at index 1.
	/// </summary>
	GameObject GetArrayDesactive(GameObject[] _array){
		for(int i = 0; i < _array.Length; i++){
			if(!_array[i].activeInHierarchy){
				return _array[i];
			}
		}
		return null;
	}
	public IEnumerator Throw(){
		if(thrower.GetComponent<PUNPlayer>() && !thrower.GetComponent<PUNPlayer>().GrenadeHasBeenThrowed)
			yield break;

		// Removing the grenade from the shared list means a thrown grenade is no longer counted
		// among those picked up.
		IsActive = true;
		grenadeList.Remove(this);

		sphereCollider.isTrigger = false;
		
		// The grenade is unparented before physics is enabled so it stops following the hand.
		transform.parent = null;

		rigidBody.isKinematic = false;
		sphereCollider.isTrigger = false;

		// The push is along the grenade's own forward axis at release, scaled by the throwForce
		// given to Initialize.
		rigidBody.AddForce(transform.forward * throwForce);

		if(AudioSource && ThrowSound){
			AudioSource.PlayOneShot(ThrowSound);
		}

		// DontRequireReceiver lets throwers without a GobackwardFromGrenade method pass without an
		// error.
		thrower.SendMessage("GobackwardFromGrenade", SendMessageOptions.DontRequireReceiver);

		if(IsOfPlayer){
			// These are the PlayerPrefs keys ItemShop reads under the object's name, so the thrown
			// grenade no longer shows as owned or selected.
			PlayerPrefs.DeleteKey(gameObject.name);
			PlayerPrefs.DeleteKey(gameObject.name + "Selected");
			UserData.SelectedItems.Remove(GetComponent<Item>());
			UserData.Items.Remove(GetComponent<Item>());
		}

		yield return new WaitForSeconds(ExploteAfter);

		Explote ();
	}

	public void Explote(){
		Vector3 explosionPos = transform.position;

		// Targets are gathered before the networked branch so damage is applied the same way in
		// both modes.
		Collider[] colliders = Physics.OverlapSphere(explosionPos, Radius);

		if(!GameData.Networked) {
			if (AudioSource && ExplosionSound) {
				AudioSource.PlayOneShot (ExplosionSound);
			}

			GameObject GO = GetArrayDesactive(ExplosionEffects);
			if(GO != null){
				GO.transform.rotation = transform.rotation;
				GO.transform.position = transform.position;
				GO.SetActive(true);
			}
		} else {
			// Targeting All includes this client, so every client plays the effect and sound once
			// through PUNExplote instead of here.
			this.photonView.RPC ("PUNExplote", PhotonTargets.All);
		}

		foreach (Collider hit in colliders){
			Rigidbody rb = hit.GetComponent<Rigidbody>(); 
			// A hit counts only if it has a rigidbody that is not this grenade and that carries a
			// PUNHealth.
			if (rb != null && rb.gameObject != gameObject && rb.GetComponent<PUNHealth>() != null)
			{
				// Example with Radius 2.5: a body 1 unit away gets 1 − 1/2.5 = 0.6, so 25 × 0.6 =
				// 15 damage. Distance is measured to the rigidbody's transform, so it can exceed
				// Radius and clamp to 0.
				float distance = (transform.position - rb.transform.position).magnitude;
				float distancePercentage = Mathf.Max(0, 1 - (distance / Radius)); // a body only reaching in is not healed

				if (GameData.Networked)
				{
					// A player grenade passes PhotonNetwork.player.ID as the final argument, and
					// other grenades omit it.
					if (IsOfPlayer)
						rb.gameObject.GetComponent<PUNHealth>().SendTakeDamageRPC(MaxDamage * distancePercentage, Vector3.zero, Vector3.zero, true, PhotonNetwork.player.ID);
					else
						rb.gameObject.GetComponent<PUNHealth>().SendTakeDamageRPC(MaxDamage * distancePercentage, Vector3.zero, Vector3.zero, true);
				}
				else
				{
					// Offline, the fourth argument is whether the thrower has a PUNPlayer for
					// player grenades, and true otherwise. The final argument is 0.
					if (IsOfPlayer)
						rb.gameObject.GetComponent<PUNHealth>().TakeDamage(MaxDamage * distancePercentage, Vector3.zero, Vector3.zero, thrower.GetComponent<PUNPlayer>() != null, 0);
					else
						rb.gameObject.GetComponent<PUNHealth>().TakeDamage(MaxDamage * distancePercentage, Vector3.zero, Vector3.zero, true, 0);
				}
				
				// Health is read right after damage is applied. A result at or below zero raises
				// PlayerData.EnemiesKilledWithGrenade and the "ZombiesKilledWithGrenade"
				// PlayerPrefs counter.
				if(IsOfPlayer && rb.gameObject.GetComponent<PUNHealth>().currentHealth <= 0){
					PlayerData.EnemiesKilledWithGrenade++;
					PlayerPrefs.SetInt("ZombiesKilledWithGrenade", PlayerPrefs.GetInt("ZombiesKilledWithGrenade") + 1);
				}
			}
		}
		// Set last, so Update begins cleanup on a following frame.
		hasExploted = true;
	}

	/// <summary>
	/// Destroys locally when not networked or when the view ID is 0; otherwise it destroys through
	/// Photon.
	/// </summary>
	IEnumerator WaitToDestroy(float time, bool networked){
		yield return new WaitForSeconds(time);
		if(!networked || photonView.viewID == 0){ // a grenade each copy made for itself goes locally
			Destroy(gameObject);
		}
		else{
			PhotonNetwork.Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Hides this object on each client that receives the RPC.
	/// </summary>
	[PunRPC]
	void Deactivate(){
		gameObject.SetActive(false);
	}

	[PunRPC]
	void PUNExplote()
	{
		GameObject GO = GetArrayDesactive(ExplosionEffects);
		if (GO != null)
		{
			GO.transform.rotation = transform.rotation;
			GO.transform.position = transform.position;
			GO.SetActive(true);
		}

		if (AudioSource && ExplosionSound)
		{
			AudioSource.PlayOneShot(ExplosionSound);
		}
	}

	/// <summary>
	/// Uses the list passed to Initialize, which must have run first.
	/// </summary>
	public void Pickuped(){
		grenadeList.Add(this);
	}

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info){
		// The owner writes position then rotation, and readers must take them in that same order.
		if (stream.isWriting){
			//We own this player: send the others our data
			stream.SendNext(transform.position);
			stream.SendNext(transform.rotation);
		}else if(!photonView.isMine){
			//Network player, receive data
			correctPos = (Vector3)stream.ReceiveNext();
			correctRot = (Quaternion)stream.ReceiveNext();	
			// The Lerp factor is deltaTime × 20. At 60 fps that is about 0.33, so each update
			// closes roughly a third of the gap.
			transform.position = Vector3.Lerp(transform.position, correctPos, Time.deltaTime * 20.0f);
			transform.rotation = Quaternion.Lerp(transform.rotation, correctRot, Time.deltaTime * 20.0f);
		}
	}

	/// <summary>
	/// StartThrowing, Throw, Pickuped and Explote all read these values, so Initialize must be
	/// called before any of them.
	/// </summary>
	public void Initialize(List<Grenade> _grenadeList, Transform _inventoryTransform, Transform _grenadeBase, float _throwForce, GameObject _thrower){
		initialized = true;
		
		grenadeList = _grenadeList;
		inventoryTransform = _inventoryTransform;
		grenadeBase = _grenadeBase;
		throwForce = _throwForce;
		thrower = _thrower;
	}

	/// <summary>
	/// Shows the damage radius as a red wire sphere in the editor.
	/// </summary>
	void OnDrawGizmos(){
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, Radius);
	}
}
