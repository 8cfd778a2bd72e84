/*
 * Applies a fixed Damage amount to any collider entering this trigger that carries a PUNHealth, as
 * an RPC when GameData.Networked is set and locally otherwise.
 */
using UnityEngine;

public class ApplyDamageOnTrigger : MonoBehaviour
{
    public float Damage = 100.0F;
    private void OnTriggerEnter(Collider other)
    {
        PUNHealth health = other.GetComponent<PUNHealth>();
        if (health)
        {
            if (GameData.Networked)
            {
                health.SendTakeDamageRPC(Damage, Vector3.zero, Vector3.zero, true, 0);
            }
            else
            {
                health.TakeDamage(Damage, Vector3.zero, Vector3.zero, true, 0);
            }
        }
    }
}
