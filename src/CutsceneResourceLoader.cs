/*
 * When it wakes, binds the actor groups of the Slate cutscene on this object to live objects. The
 * "WoozleGoozle" group gets the first element of CutsceneResourceManager's list, and each name in
 * slateTracks gets the manager element with the same name. A named custom actor and a
 * "ManagerElements" group can also be bound through GameObject.Find.
 */
using UnityEngine;
using System.Collections.Generic;
public class CutsceneResourceLoader : MonoBehaviour
{
    [Header("Additional Animationtracks that are Components of Woozle")]
    public List<string> slateTracks;
    [Header("Additional CustomEvents/Scripts")]
    public bool customAnimationTrack = false;
    public string customAnimationTrackActor = string.Empty;

    [Header("Managerelements used")]
    public bool managerElements = false;

    public Slate.Cutscene cutscene;
    public GameObject woozleGoozle;
    public bool groupnameSet;
    // Use this for initialization
    void Awake()
    {
        cutscene = GetComponent<Slate.Cutscene>();
        // Requires CutsceneResourceManager.instance to exist with a non-empty element list.
        woozleGoozle = CutsceneResourceManager.instance.woozleGoozleElements[0];
        cutscene.SetGroupActorOfName("WoozleGoozle", woozleGoozle);
        groupnameSet = true;
        if (slateTracks.Count != 0)
        {

            for (int i = 0; i < slateTracks.Count; i++)
            {
                for (int j = 0; j < CutsceneResourceManager.instance.woozleGoozleElements.Count; j++)
                {
                    // Matching is exact and case-sensitive, and break leaves only the inner loop.
                    // For example, with slateTracks ["Hat"] and elements "Body" and "Hat", group
                    // "Hat" gets element 1; unmatched names bind nothing.
                    if (string.Equals(CutsceneResourceManager.instance.woozleGoozleElements[j].name, slateTracks[i]))
                    {
                        cutscene.SetGroupActorOfName(slateTracks[i], CutsceneResourceManager.instance.woozleGoozleElements[j]);
                        if(Application.isEditor) Debug.Log("Referenced element found. Breaking.");
                        break;
                    }
                }
            }
        }

        if (customAnimationTrack)
        {
            // GameObject.Find returns null when no active object has that name, and that null is
            // what gets passed on.
            cutscene.SetGroupActorOfName(customAnimationTrackActor, GameObject.Find(customAnimationTrackActor));
        }
        if (managerElements)
        {
            cutscene.SetGroupActorOfName("ManagerElements", GameObject.Find("ManagerElements"));
        }

    }
}
