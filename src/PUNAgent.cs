/*
 * Sends the owning client's position and rotation to other clients, whose copies ease toward the
 * last received pose every frame.
 */
using Photon;
using UnityEngine;

public class PUNAgent : PunBehaviour
{
    private Vector3 correctPlayerPos;
        
    private Quaternion correctPlayerRot;

    /// <summary>
    /// False until the first update arrives, so remote copies don't ease toward the default zero
    /// pose.
    /// </summary>
    private bool hasReceived;

    private void Update()
    {
        if (this.hasReceived && !base.photonView.isMine)
        {
            // At 60 fps the factor is about 0.17, closing a sixth of the gap per frame.
            base.transform.position = Vector3.Lerp(base.transform.position, this.correctPlayerPos, Time.deltaTime * 10f);
            base.transform.rotation = Quaternion.Lerp(base.transform.rotation, this.correctPlayerRot, Time.deltaTime * 10f);
        }
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            if (base.photonView.isMine)
            {
                stream.SendNext(base.transform.position);
                stream.SendNext(base.transform.rotation);
            }
            return;
        }
        if (!base.photonView.isMine)
        {
            // Must match the owner's write order: position, then rotation.
            this.correctPlayerPos = (Vector3)stream.ReceiveNext();
            this.correctPlayerRot = (Quaternion)stream.ReceiveNext();
            this.hasReceived = true;
        }
    }
}
