using UnityEngine;
using System.Collections;

public class PUNMuzzleFlash : Photon.PunBehaviour {

	public float TimeToDesactivate = 2f;
	bool hasrecebeeninstantiated = true;

	void Awake() {

	}

	public override void OnPhotonInstantiate(PhotonMessageInfo info) {
		base.OnPhotonInstantiate(info);
		hasrecebeeninstantiated = true;
		Debug.Log(" ON PHOTON INSTANTIANTE FLASH");
		Debug.Log(GameManager.current.LocalPlayer.name);
		photonView.RPC("Desactivate", PhotonTargets.All, 0f);
	}

	void OnEnable() {
		if (!hasrecebeeninstantiated)
			StartCoroutine(Desactivate(TimeToDesactivate));
	}

	[PunRPC]
	IEnumerator Desactivate(float _delay) {
		yield return new WaitForSeconds(_delay);
		hasrecebeeninstantiated = false;
		gameObject.SetActive(false);
	}
}
