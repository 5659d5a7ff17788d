// Stand-in for the UnityEngine.* namespaces the scripts import: UI (Image, Text, CanvasScaler), Events
// (UnityEvent), SceneManagement (sceneLoaded), Audio, Networking, EventSystems, the lightweight render
// pipeline asset, and the namespaces that are imported but unused (Rendering, Serialization).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class CanvasScaler : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void Reset() => sceneLoaded = null;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();
        /// <summary>
        /// Always false in this stub, unlike Unity, which reports whether the pointer is over an
        /// event-system object, so callers never treat a touch as a hit on the UI.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
    }
}

namespace UnityEngine.Experimental.Rendering.LightweightPipeline
{
    public class LightweightPipelineAsset : ScriptableObject
    {
        public int msaaSampleCount = 4;
        public float renderScale = 1f;
    }
}

namespace UnityEngine.Rendering { }

namespace UnityEngine.Serialization { }
