/*
 * Counts frame time and, once DestroyAfter seconds have passed, the owning client destroys the
 * object across the network.
 */
using Photon;
using UnityEngine;

public class PUNDestroy : PunBehaviour
{
	private float destroyTimer;

	public float DestroyAfter = 2f;

	private void Update()
	{
		this.destroyTimer += Time.deltaTime;
		// Clients that do not own the object keep counting but never destroy it.
		if (this.destroyTimer >= this.DestroyAfter && base.photonView.isMine)
		{
			PhotonNetwork.Destroy(base.gameObject);
		}
	}
}
