// Stand-in for Unity's engine API: Animator, playing named states of a controller the host builds
// (state lengths, next states, animation events, triggers and integer transitions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal class State
        {
            public string Name, Next;
            public float Length;
            public List<(float time, string function, string parameter)> Events = new List<(float, string, string)>();
        }

        internal readonly Dictionary<string, State> _states = new Dictionary<string, State>();
        internal readonly Dictionary<string, string> _triggers = new Dictionary<string, string>();
        internal readonly List<(string parameter, int value, string state)> _intTransitions = new List<(string, int, string)>();

        // The state played when the animator starts.
        public string DefaultState;

        // nextState follows at the clip's end; without one the animator stays in the state.
        public void AddState(string state, float length, string nextState = null) =>
            _states[state] = new State { Name = state, Length = length, Next = nextState };
        public void AddEvent(string state, float time, string functionName, string stringParameter = null) =>
            _states[state].Events.Add((time, functionName, stringParameter));
        public void AddTrigger(string trigger, string state) => _triggers[trigger] = state;
        public void AddIntegerTransition(string parameter, int value, string state) => _intTransitions.Add((parameter, value, state));
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        Dictionary<string, int> _ints = new Dictionary<string, int>();
        [NonSerialized] RuntimeAnimatorController.State _state;
        [NonSerialized] float _time;
        [NonSerialized] bool _fresh;
        [NonSerialized] int _playId;

        // No root motion is simulated.
        public Vector3 deltaPosition => Vector3.zero;

        public int GetInteger(string name) => _ints.TryGetValue(name, out var v) ? v : 0;
        /// <summary>
        /// The matching state plays at once from whatever state is current, with no blending. A
        /// real Animator takes the transition only from states the controller links, at its next
        /// update.
        /// </summary>
        public void SetInteger(string name, int value)
        {
            _ints[name] = value;
            var c = runtimeAnimatorController;
            if (c == null) return;
            foreach (var (p, v, s) in c._intTransitions)
                if (p == name && v == value) { Play(s); return; }
        }
        /// <summary>
        /// A trigger with no mapped state is dropped here, whereas a real Animator keeps it set
        /// until a transition consumes it.
        /// </summary>
        public void SetTrigger(string name)
        {
            if (runtimeAnimatorController != null && runtimeAnimatorController._triggers.TryGetValue(name, out var s)) Play(s);
        }

        public void Play(string stateName)
        {
            if (runtimeAnimatorController == null || !runtimeAnimatorController._states.TryGetValue(stateName, out var st)) {
                Debug.LogWarning("Animator.Play: state '" + stateName + "' not found");
                return;
            }
            _state = st; _time = 0f; _fresh = true; _playId++;
        }

        // One frame: the state's time advances, passed events are called, at the end the next state follows.
        internal void Tick()
        {
            if (_state == null && runtimeAnimatorController?.DefaultState != null) Play(runtimeAnimatorController.DefaultState);
            if (_state != null) {
                var st = _state; int id = _playId;
                float prev = _fresh ? -1f : _time;
                _fresh = false;
                _time += Time.deltaTime;
                foreach (var e in st.Events.Where(e => e.time > prev && e.time <= _time).OrderBy(e => e.time).ToList()) {
                    foreach (var mb in gameObject._components.OfType<MonoBehaviour>().ToList()) {
                        if (e.parameter != null && EngineLoop.FindMethod(mb.GetType(), e.function, 1) != null) EngineLoop.Send(mb, e.function, e.parameter);
                        else EngineLoop.Send(mb, e.function);
                    }
                    if (id != _playId || !IsAlive(this)) return;
                }
                if (_time >= st.Length && prev < st.Length && st.Next != null) Play(st.Next);
            }
            foreach (var mb in gameObject._components.OfType<MonoBehaviour>().ToList()) EngineLoop.Send(mb, "OnAnimatorMove");
        }
    }
}
