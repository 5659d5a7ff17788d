/*
 * Rebuilds the render texture that a camera draws into and hands it, with a supplied dust texture,
 * to the dust-swipe material. Resolution values come from GameManager on Awake and through its
 * resolution event, but SetNewtexture overwrites them with the live screen size before rebuilding.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetDustSwiperTexture : MonoBehaviour
{
    public Camera _renderToTextureCam;
    public Material dustSwipeMaterial;
    public DustSwiper dustSwiper;
    public CanvasScaler explosionCanvas;

    public int screenWidth = 1920;
    public int screenHeight = 1080;

    void Awake()
    {
        // Unsubscribed again in OnDestroy so the static event stops calling this component once it
        // is destroyed.
        GameManager.OnSetGlobalResolution += SetResolutionScale;

        screenWidth = GameManager.instance.screenWidth;
        screenHeight = GameManager.instance.screenHeight;
    }

    void OnDestroy()
    {
        GameManager.OnSetGlobalResolution -= SetResolutionScale;
    }

    void SetResolutionScale(int width, int height)
    {
        screenWidth = width;
        screenHeight = height;
    }


    private void ScaleDustSwiperElements(int width, int height)
    {
        Debug.Log("Set Render texture");
        // Centers the camera on the texture and sets the orthographic size to half the height, so
        // the view spans height units vertically. Integer division drops the half, so 1081 gives
        // 540.
        _renderToTextureCam.gameObject.transform.localPosition = new Vector3((width / 2), (height / 2), -100);
        _renderToTextureCam.orthographicSize = height / 2;
        _renderToTextureCam.rect = new Rect(0, 0, width, height);

        //Aktuelles Rendertarget freigeben / löschen
        if (_renderToTextureCam.targetTexture != null)
        {
            // Frees the old texture's GPU memory and the texture itself before it is replaced.
            _renderToTextureCam.targetTexture.Release();
            Destroy(_renderToTextureCam.targetTexture);
        }

        //Neue Textur als Rendertarget erstellen
        _renderToTextureCam.targetTexture = new RenderTexture(width, height, 8);

        //Der Sandkasten arbeitet mit dem neuen Rendertarget
        dustSwipeMaterial.SetTexture("_DustSwipeTexture", _renderToTextureCam.targetTexture);
    }


    public void SetNewtexture(Texture2D texture)
    {
        screenWidth = Screen.width;
        screenHeight = Screen.height;

        ScaleDustSwiperElements(screenWidth, screenHeight);

        dustSwipeMaterial.SetTexture("_dusttexture", texture);
    }


    void OnDisable()
    {
        // Detaches the texture so the camera stops rendering into it while disabled.
        _renderToTextureCam.targetTexture = null;
    }
}
