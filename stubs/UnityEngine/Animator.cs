// Stand-in for Unity's Animator and StateMachineBehaviour: parameters, and states holding
// behaviours as a controller asset would. The scene adds states and may bind a state to a bool or
// trigger parameter; each frame the animator enters the bound state when its parameter is set,
// returns to the entry state when that bool is cleared, and calls OnStateUpdate. No clip is played.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo { }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class Animator : Behaviour
    {
        sealed class State
        {
            public string name;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public string boundParameter;
            public float exitAfter = -1;
        }

        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        Dictionary<string, bool> triggers = new Dictionary<string, bool>();
        Dictionary<string, int> ints = new Dictionary<string, int>();
        List<State> states = new List<State>();
        State current;
        float enteredAt;

        internal override void AfterClone()
        {
            bools = new Dictionary<string, bool>(bools); triggers = new Dictionary<string, bool>(triggers);
            ints = new Dictionary<string, int>(ints);
            states = new List<State>(states);
            current = states.FirstOrDefault();
        }

        // ---- the scene's side (what a controller asset holds)
        /// <summary>Adds a state; the first one added is the entry state. Each behaviour's Awake runs now.</summary>
        public void AddState(string stateName, params StateMachineBehaviour[] behaviours)
        {
            var s = new State { name = stateName };
            s.behaviours.AddRange(behaviours);
            states.Add(s);
            foreach (var b in behaviours) Engine.Send(b, "Awake");
            if (current == null) current = s;
        }
        /// <summary>Setting this bool or trigger enters the state; clearing the bool returns to the entry state.</summary>
        public void BindState(string stateName, string parameter) { Find(stateName).boundParameter = parameter; }
        /// <summary>Leaves the state for the entry state once it has run this long (a transition with exit time).</summary>
        public void ExitAfter(string stateName, float seconds) { Find(stateName).exitAfter = seconds; }
        public string currentStateName { get { return current?.name; } }
        public IEnumerable<KeyValuePair<string, object>> Parameters()
        {
            return bools.Select(p => new KeyValuePair<string, object>(p.Key, p.Value))
                .Concat(triggers.Select(p => new KeyValuePair<string, object>(p.Key, p.Value)))
                .Concat(ints.Select(p => new KeyValuePair<string, object>(p.Key, p.Value))).ToList();
        }

        State Find(string stateName) { return states.FirstOrDefault(s => s.name == stateName); }

        // ---- what the scripts call
        public void SetBool(string name, bool value) { bools[name] = value; }
        /// <summary>A trigger reads as a bool that is set until it is consumed or reset.</summary>
        public bool GetBool(string name) { return bools.TryGetValue(name, out var v) ? v : triggers.TryGetValue(name, out v) && v; }
        public void SetTrigger(string name) { triggers[name] = true; }
        public void ResetTrigger(string name) { triggers[name] = false; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { return ints.TryGetValue(name, out var v) ? v : 0; }

        /// <summary>Exits the current state and enters the named one.</summary>
        public void Play(string stateName)
        {
            var next = Find(stateName);
            if (next == null) { Debug.LogWarning("Animator.Play: state could not be found: " + stateName); return; }
            Enter(next);
        }

        void Enter(State next)
        {
            var from = current;
            if (from != null)
                foreach (var b in from.behaviours.ToArray()) Call(() => b.OnStateExit(this, default(AnimatorStateInfo), 0));
            current = next;
            enteredAt = Time.time;
            foreach (var b in next.behaviours.ToArray()) Call(() => b.OnStateEnter(this, default(AnimatorStateInfo), 0));
        }

        static void Call(System.Action a)
        {
            try { a(); }
            catch (System.Exception e) { Debug.LogException(e); }
        }

        /// <summary>The animator's update, once a frame after the coroutines.</summary>
        internal void Tick()
        {
            if (current == null) return;
            foreach (var s in states)
            {
                if (s.boundParameter == null || s == current) continue;
                if (triggers.TryGetValue(s.boundParameter, out var t) && t)
                {
                    triggers[s.boundParameter] = false;
                    Enter(s);
                    break;
                }
                if (bools.TryGetValue(s.boundParameter, out var b) && b)
                {
                    Enter(s);
                    break;
                }
            }
            if (current != states[0] && current.boundParameter != null && bools.TryGetValue(current.boundParameter, out var held) && !held)
                Enter(states[0]);
            else if (current.exitAfter >= 0 && Time.time - enteredAt >= current.exitAfter)
                Enter(states[0]);
            if (!isActiveAndEnabled) return;
            var now = current;
            foreach (var b in now.behaviours.ToArray()) Call(() => b.OnStateUpdate(this, default(AnimatorStateInfo), 0));
        }
    }
}
