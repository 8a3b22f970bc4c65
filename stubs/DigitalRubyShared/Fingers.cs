// Stand-in for the touch-gesture package (DigitalRubyShared): FingersScript feeds the current
// touches to its gestures each frame; ScaleGestureRecognizer follows two fingers and reports the
// change of their distance. Only the members the scripts call, written from those callers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DigitalRubyShared
{
    public enum GestureRecognizerState { Possible, Began, Executing, Ended }

    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

    public abstract class GestureRecognizer
    {
        public GestureRecognizerState State { get; private set; } = GestureRecognizerState.Possible;
        public event GestureRecognizerStateUpdatedDelegate StateUpdated;

        protected void SetState(GestureRecognizerState state)
        {
            State = state;
            StateUpdated?.Invoke(this);
        }
        internal abstract void ProcessTouches(IList<Touch> touches);
    }

    /// <summary>
    /// Two touches: Began when the second finger lands, Executing while they move with
    /// ScaleMultiplier = this frame's distance / last frame's, Ended when one lifts.
    /// </summary>
    public class ScaleGestureRecognizer : GestureRecognizer
    {
        float lastDistance;
        public float ScaleMultiplier { get; private set; } = 1f;

        internal override void ProcessTouches(IList<Touch> touches)
        {
            var down = touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled).ToList();
            bool tracking = State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing;
            if (down.Count < 2)
            {
                if (tracking)
                {
                    ScaleMultiplier = 1f;
                    SetState(GestureRecognizerState.Ended);
                    SetState(GestureRecognizerState.Possible);
                }
                return;
            }
            float distance = (down[0].position - down[1].position).magnitude;
            if (!tracking)
            {
                lastDistance = distance;
                ScaleMultiplier = 1f;
                SetState(GestureRecognizerState.Began);
                return;
            }
            if (distance == lastDistance || lastDistance <= 0) return;
            ScaleMultiplier = distance / lastDistance;
            lastDistance = distance;
            SetState(GestureRecognizerState.Executing);
        }
    }

    public class FingersScript : MonoBehaviour
    {
        public static FingersScript Instance { get; private set; }
        readonly List<GestureRecognizer> gestures = new List<GestureRecognizer>();

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        public bool AddGesture(GestureRecognizer gesture)
        {
            if (gesture == null || gestures.Contains(gesture)) return false;
            gestures.Add(gesture);
            return true;
        }

        void Update()
        {
            var touches = UnityEngine.Input.touches;
            foreach (var g in gestures.ToArray()) g.ProcessTouches(touches);
        }
    }
}
