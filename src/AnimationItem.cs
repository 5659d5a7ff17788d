/*
 * A serializable name-and-length entry whose Cutscene reference exists only at runtime and is not
 * serialized.
 */
using Slate;
using UnityEngine;

[System.Serializable]
public class AnimationItem
{
    [System.NonSerialized]
    public Cutscene _cutscene;

    public string name;
    public float length;
}
