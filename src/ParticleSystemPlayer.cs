/*
 * Starts the assigned Particles system from the private PlayParticles method.
 */
using UnityEngine;

public class ParticleSystemPlayer : MonoBehaviour
{

    public ParticleSystem Particles;

    void PlayParticles()
    {
        Particles.Play();
    }

}
