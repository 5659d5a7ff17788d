// Stand-in for Unity's Input: the host queues touches, one for each frame; with
// simulateMouseWithTouches the mouse calls follow the touch. No keyboard or gyroscope is here.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Ended }

    public enum KeyCode { A, J }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
    }

    public static class Input
    {
        static readonly Queue<Touch> queued = new Queue<Touch>();
        static Touch? current;
        static Vector3 lastMousePosition;
        public static bool simulateMouseWithTouches = true;
        public static bool multiTouchEnabled = true;
        public static Gyroscope gyro { get; } = new Gyroscope();
        public static Vector3 mousePosition { get; private set; }

        /// <summary>Queues one touch for the next frame that has none yet.</summary>
        public static void QueueTouch(TouchPhase phase, float x, float y) => queued.Enqueue(new Touch { phase = phase, position = new Vector2(x, y) });

        internal static void Reset()
        {
            queued.Clear();
            current = null;
            mousePosition = lastMousePosition = Vector3.zero;
            simulateMouseWithTouches = true;
            multiTouchEnabled = true;
        }

        internal static void BeginFrame()
        {
            current = queued.Count > 0 ? queued.Dequeue() : (Touch?)null;
            lastMousePosition = mousePosition;
            if (!current.HasValue || !simulateMouseWithTouches) return;
            mousePosition = current.Value.position;
            if (current.Value.phase == TouchPhase.Began) lastMousePosition = mousePosition;
        }

        public static int touchCount => current.HasValue ? 1 : 0;
        public static Touch GetTouch(int index) => current.Value;
        public static bool GetKeyDown(KeyCode key) => false;

        static bool MousePhase(TouchPhase phase) => simulateMouseWithTouches && current.HasValue && current.Value.phase == phase;
        public static bool GetMouseButtonDown(int button) => button == 0 && MousePhase(TouchPhase.Began);
        public static bool GetMouseButtonUp(int button) => button == 0 && MousePhase(TouchPhase.Ended);

        /// <summary>"Mouse X" and "Mouse Y": how far the pointer moved since the last frame.</summary>
        public static float GetAxis(string axisName) =>
            axisName == "Mouse X" ? mousePosition.x - lastMousePosition.x : axisName == "Mouse Y" ? mousePosition.y - lastMousePosition.y : 0f;
    }
}
