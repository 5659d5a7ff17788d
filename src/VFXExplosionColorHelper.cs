/*
 * Recolors an explosion effect with a randomly chosen palette and drives its animation.
 * PlayExplosion picks a palette index, tints both sprite layers and the stain particles, then
 * fires the explosion trigger and a vibration. SetIdle pauses the particles and returns the
 * animator to idle. Start caches the Animator that both calls use.
 */
using UnityEngine;
public class VFXExplosionColorHelper : MonoBehaviour {

    [System.Serializable]
    public struct colorPalette
    {
        public Color Color1, Color2;
    }

    public SpriteRenderer FirstLayer, SecondLayer;

    public ParticleSystem Stains;

    Color firstLayerColor, secondLayerColor, stainColor;

    static readonly int explosionTrigger = Animator.StringToHash("PlayExplosion");
    static readonly int idleTrigger = Animator.StringToHash("Idle");

    Animator animator;

    public colorPalette[] ColorPalettes;

    public colorPalette failColor;

    void Start()
    {
        animator = GetComponent<Animator>();
    }

    public void PlayExplosion()
    {
        animator.SetTrigger(idleTrigger);

        int selectedColorIndex;

        selectedColorIndex = RandomSelectColor();
        Debug.Log(selectedColorIndex);
        
        firstLayerColor = ColorPalettes[selectedColorIndex].Color1;
        secondLayerColor = ColorPalettes[selectedColorIndex].Color2;

        if(FirstLayer != null)
        {
            FirstLayer.color = firstLayerColor;
        }

        if (SecondLayer != null)
        {
            SecondLayer.color = secondLayerColor;
        }
        
        Stains.Play();
        // The stain particles take the second layer's color.
        Stains.startColor = secondLayerColor;
        
        animator.SetTrigger(explosionTrigger);

        GameManager.instance.Vibrate();

    }

    public void PlayExplosionSound()
    {
        AudioManager.instance.PlayExplosionSound();
    }

    public void SetIdle()
    {
        Stains.Pause();
        animator.SetTrigger(idleTrigger);
    }

    int RandomSelectColor()
    {
        // Integer Random.Range excludes its upper bound, so with 3 palettes the index is 0, 1 or
        // 2; an empty array yields 0, which the indexing in PlayExplosion then rejects.
        return Random.Range(0, ColorPalettes.Length);
    }

    void PauseParticles()
    {
        Stains.Pause();
    }

    // Update is called once per frame
    void Update () {
		
	}
}
