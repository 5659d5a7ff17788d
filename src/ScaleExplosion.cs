/*
 * Rescales the assigned explosion object once on Awake by the screen's aspect ratio relative to
 * 16:9. On a 4:3 screen (1.333 / 1.778 = 0.75), a scale of 2 becomes 1.5.
 */
using UnityEngine;

public class ScaleExplosion : MonoBehaviour
{
	public GameObject explosion;

	void Start()
	{
    	
	}

	void Update()
	{
    	
	}

	void Awake()
	{
    	CalculateScale();
	}


	void CalculateScale()
	{
   	 // 3840 x 2160 = 16 : 9 = 1.7777778
   	 float defaultResolution = 1.7777778f;
   	 Debug.Log(defaultResolution);
    
   	 // get the current resolution
   	 float width = Screen.width;
   	 float height = Screen.height;
    
   	 float resolution = (width / height);
   	 float resolutionDifferecne = resolution / defaultResolution;
   	 Debug.Log(resolution / defaultResolution);
    
   	 // Multiplies the existing scale, so each call compounds on the previous result.
   	 float scaleX = explosion.transform.localScale.x * resolutionDifferecne;
   	 float scaleY = explosion.transform.localScale.y * resolutionDifferecne;
   	 float scaleZ = explosion.transform.localScale.z * resolutionDifferecne;
   	 explosion.transform.localScale = new Vector3(scaleX, scaleY, scaleZ);
	}
}
