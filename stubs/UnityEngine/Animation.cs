// Stand-in for the Unity engine (UnityEngine.dll): legacy Animation and Animator.
// No pose is computed: states only keep their time, and the Animator follows its controller's transitions.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        /// <summary>
        /// Here length is a plain field that defaults to one second. In Unity it is read-only and
        /// comes from the clip's curves.
        /// </summary>
        public float length = 1f;
        public WrapMode wrapMode;
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }
        public string name { get; set; }
        public float time;
        public float speed = 1f;
        public bool enabled;
        public WrapMode wrapMode;
        public float length => clip.length;
        public float normalizedTime { get => time / length; set => time = value * length; }

        public static implicit operator bool(AnimationState s) => s != null;
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> _states = new List<AnimationState>();

        public AnimationClip clip;
        public WrapMode wrapMode;

        /// The clips the prefab holds.
        public AnimationClip[] Clips = new AnimationClip[0];

        List<AnimationState> States
        {
            get
            {
                if (_states.Count == 0)
                    foreach (var c in Clips.Concat(new[] { clip }).Where(c => c != null).Distinct())
                        _states.Add(new AnimationState(c, c.name));
                return _states;
            }
        }

        public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);
        public IEnumerator GetEnumerator() => States.ToArray().GetEnumerator();

        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string name)
        {
            var s = this[name];
            if (s == null) return false;
            foreach (var other in States) other.enabled = false;
            s.enabled = true;
            s.time = 0f;
            return true;
        }
        public void Blend(string name, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            var s = this[name];
            if (s == null) return;
            // Only enabled is set here: fadeLength is ignored, and no weight is faded. Unity fades
            // the state's weight toward targetWeight over fadeLength.
            s.enabled = targetWeight > 0f;
        }
        public void Stop() { foreach (var s in States) { s.enabled = false; s.time = 0f; } }

        void Update()
        {
            foreach (var s in States)
            {
                if (!s.enabled) continue;
                s.time += Time.deltaTime * s.speed;
                var mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                if (s.time >= s.length && mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
        }
    }

    public class RuntimeAnimatorController : Object { }

    /// The small state machine that a scene gives an Animator: states, and transitions on integer parameters.
    public class AnimatorController : RuntimeAnimatorController
    {
        internal sealed class Transition
        {
            public string From, To, Parameter;
            public int Value;
            public float Duration;
        }

        internal readonly string EntryState;
        internal readonly List<Transition> Transitions = new List<Transition>();

        public AnimatorController(string entryState) { EntryState = entryState; }

        /// from null means any state.
        public AnimatorController AddTransition(string from, string to, string parameter, int value, float duration)
        {
            Transitions.Add(new Transition { From = from, To = to, Parameter = parameter, Value = value, Duration = duration });
            return this;
        }
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        internal AnimatorStateInfo(string name)
        {
            _name = name;
        }
        public bool IsName(string name) => _name == name || _name != null && name.EndsWith("." + _name);
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        string _state;
        AnimatorController.Transition _transition;
        float _transitionTime;

        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorUpdateMode updateMode;
        public float speed = 1f;

        AnimatorController Controller => runtimeAnimatorController as AnimatorController;

        public void SetInteger(string n, int v) => _parameters[n] = v;
        public int GetInteger(string n) => _parameters.TryGetValue(n, out var v) ? (int)v : 0;

        /// <summary>
        /// The layer argument is ignored, so every index reads the one state machine.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo(_state ?? Controller?.EntryState);

        void Update()
        {
            var controller = Controller;
            if (controller == null) return;
            if (_state == null) _state = controller.EntryState;
            // AnimatePhysics is timed like Normal here, once per Update with deltaTime, while
            // Unity steps such an Animator with the physics loop.
            var dt = (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
            if (_transition == null)
            {
                _transition = controller.Transitions.FirstOrDefault(t =>
                    (t.From == null || t.From == _state) && t.To != _state && GetInteger(t.Parameter) == t.Value);
                _transitionTime = 0f;
            }
            if (_transition != null)
            {
                _transitionTime += dt;
                if (_transitionTime >= _transition.Duration)
                {
                    _state = _transition.To;
                    _transition = null;
                }
            }
        }
    }
}
