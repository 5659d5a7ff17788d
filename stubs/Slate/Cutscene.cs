// Stand-in for Slate, the cutscene sequencer (sold outside any registry): a Cutscene is a behaviour
// with a length whose time runs each frame while it plays; it raises the two static events, binds
// actors to groups, and fires the events the host attaches (time, object name, method) by SendMessage.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Slate
{
    [Serializable]
    public class CutsceneEvent
    {
        public float time;
        public string target;
        public string method;
    }

    public class Cutscene : MonoBehaviour
    {
        public enum StopMode { Skip, Rewind, Hold }

        public static event Action<Cutscene> OnCutsceneStarted;
        public static event Action<Cutscene> OnCutsceneStopped;

        public float length = 3f;
        public StopMode defaultStopMode;
        public List<CutsceneEvent> events;
        public float currentTime;
        /// <summary>The actors bound to each group by SetGroupActorOfName.</summary>
        [NonSerialized] public readonly Dictionary<string, GameObject> groupActors = new Dictionary<string, GameObject>();
        bool active;

        public bool isActive => active;

        public void SetGroupActorOfName(string groupName, GameObject newActor) => groupActors[groupName] = newActor;

        public void Play()
        {
            if (active) return;
            active = true;
            currentTime = 0;
            OnCutsceneStarted?.Invoke(this);
        }

        public void Stop()
        {
            if (!active) return;
            active = false;
            if (defaultStopMode == StopMode.Rewind) currentTime = 0;
            OnCutsceneStopped?.Invoke(this);
        }

        void Update()
        {
            if (!active) return;
            float previous = currentTime;
            currentTime = Math.Min(length, currentTime + Time.deltaTime);
            foreach (CutsceneEvent e in events.ToArray())
            {
                if (e.time <= previous || e.time > currentTime) continue;
                GameObject target = GameObject.Find(e.target);
                if (target == null) Debug.LogError("Cutscene event target not found: " + e.target);
                else target.SendMessage(e.method);
            }
            if (active && currentTime >= length) Stop();
        }
    }
}
