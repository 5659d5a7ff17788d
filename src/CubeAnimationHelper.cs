/*
 * Stores a particle system and a Topic passed to SetId, and offers calls that play the particles
 * or put the topic's texture on this mesh.
 */
using UnityEngine;

public class CubeAnimationHelper : MonoBehaviour
{
    public ParticleSystem Particles;
    public int p;
    public Topic t;

    public void PlayParticleAnim()
    {
        Particles.Play();
    }

    public void SwitchTexture()
    {
        GetComponent<MeshRenderer>().material.mainTexture = t.texture;
    }

    public void SetId(int pRef, Topic tRef)
    {
        p = pRef;
        t = tRef;
    }
}
