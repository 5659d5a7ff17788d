using UnityEngine;

/// <summary>
/// Animation-event targets for the explosion sequence: screenshot, explosion sound and sparkle
/// sound.
/// </summary>
public class CaptureScreenshot : MonoBehaviour
{
    public Explosion explosion;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    [ContextMenu("Screenshot")]
    public void TakeScreenshot()
    {
       explosion.TakeScreenshot();
    }

    public void PlayExplosionSound()
    {
        AudioManager.instance.PlayExplosionSound();
    }

    public void ShowFlareAni()
    {
        AudioManager.instance.PlayAudio("Room","SFX_05_sparkle");
        
    }

    public void HideFlare()
    {
            AudioManager.instance.roomAudio.Stop();
        
    }
}
