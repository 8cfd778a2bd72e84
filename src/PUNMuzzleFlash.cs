/*
 * Hides a muzzle flash after it is spawned, and again a set time after each later re-enable. When
 * the flash is network-instantiated, an RPC to all clients hides it at once. OnEnable schedules
 * the hide only after the justInstantiated flag has been cleared.
 */
using UnityEngine;
using System.Collections;

public class PUNMuzzleFlash : Photon.PunBehaviour {

	public float TimeToDesactivate = 2f;
	bool justInstantiated = true;

	void Awake() {

	}

	public override void OnPhotonInstantiate(PhotonMessageInfo info) {
		base.OnPhotonInstantiate(info);
		justInstantiated = true;
		Debug.Log(" ON PHOTON INSTANTIANTE FLASH");
		Debug.Log(GameManager.current.LocalPlayer.name);
		photonView.RPC("Desactivate", PhotonTargets.All, 0f);
	}

	void OnEnable() {
		if (!justInstantiated)
			StartCoroutine(Desactivate(TimeToDesactivate));
	}

	[PunRPC]
	IEnumerator Desactivate(float _delay) {
		yield return new WaitForSeconds(_delay);
		// Clears the flag so that the next OnEnable starts a timed hide.
		justInstantiated = false;
		gameObject.SetActive(false);
	}
}
