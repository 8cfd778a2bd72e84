/*
 * Deactivates this GameObject after TimeToDesactivate seconds, once its ParticleSystem has
 * stopped, or both, depending on which flags are set.
 */
using UnityEngine;

public class DesactivateWithCondition : MonoBehaviour
{
    public bool OnParticleStop;
    public bool AfterTime;

    public float TimeToDesactivate = 2;
    float timer;

    ParticleSystem particleSy;

    void Awake()
    {
        particleSy = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        if (AfterTime)
        {
            timer += Time.deltaTime;
            if (timer >= TimeToDesactivate)
            {
                // The timer is reset before deactivation, so re-enabling the object starts a full
                // countdown again.
                timer = 0;
                gameObject.SetActive(false);
            }
        }

        if (OnParticleStop)
        {
            // Requires a ParticleSystem on the same object when OnParticleStop is set.
            if (particleSy.isStopped)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
