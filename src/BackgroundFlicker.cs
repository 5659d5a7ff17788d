/*
 * Switches the background between a dark and a light look by setting two shader floats on a
 * material to opposite values: 1 and 0 for dark, 0 and 1 for light. The dark field tracks which
 * look is current.
 */
using UnityEngine;

public class BackgroundFlicker : MonoBehaviour
{
    /// <summary>
    /// Changes are made to this material itself, so every renderer sharing it switches at the same
    /// time.
    /// </summary>
    public Material shaderMaterial;

    [HeaderAttribute("Emmissive Amount")]
    public float emmisiveAmount;
    
    [HeaderAttribute("Current LightMode")]
    public bool dark;
    
    [HeaderAttribute("LerpTextureAmount")]
    public float lerpTextureAmount = 0.7f;

    private void Awake()
    {
        // The shader starts in the state the dark field says, so the first toggle changes it.
        shaderMaterial.SetFloat("Vector1_520F2356", dark ? 1 : 0);
        shaderMaterial.SetFloat("Vector1_32A82D83", dark ? 0 : 1);
    }

    [ContextMenu("Toggle background")]
    public void ToogleBackground()
    {
        if (dark)
        {
            shaderMaterial.SetFloat("Vector1_520F2356",0);
            shaderMaterial.SetFloat("Vector1_32A82D83",1);
            dark = false;
        }
        else
        { 
            shaderMaterial.SetFloat("Vector1_520F2356", 1);
            shaderMaterial.SetFloat("Vector1_32A82D83",0);
            dark = true;
        }
    }
}
