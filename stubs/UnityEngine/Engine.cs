// Stand-in for the Unity engine (UnityEngine.dll): the player loop that sends the messages,
// runs coroutines, destroys objects and loads scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        static readonly List<Behaviour> _pendingStart = new List<Behaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> _pendingDestroy = new List<KeyValuePair<Object, double>>();
        static int _suspended;
        static int _nextSceneHandle = 1;
        internal static int PendingLoad = -1;

        public static Scene ActiveScene;
        public static bool BuildingPrefab;

        /// Called after each fixed step's FixedUpdates: the physics simulation.
        public static Action PhysicsStep = Physics2DWorld.Step;

        public static Scene CreationScene => BuildingPrefab ? default : ActiveScene;

        public static void Reset()
        {
            foreach (var go in _objects.ToArray()) go._destroyed = true;
            foreach (var b in _behaviours) b._destroyed = true;
            _objects.Clear();
            _behaviours.Clear();
            _pendingStart.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            _suspended = 0;
            PendingLoad = -1;
            ActiveScene = default;
            BuildingPrefab = false;
            Time.Reset();
            Input.Reset();
            Random.InitState(1);
        }

        public static void Register(GameObject go) => _objects.Add(go);
        public static IEnumerable<GameObject> AllGameObjects() => _objects;

        public static IDisposable Suspend() => new Suspension();

        sealed class Suspension : IDisposable
        {
            bool _done;
            public Suspension() { _suspended++; }
            public void Dispose() { if (!_done) { _done = true; _suspended--; } }
        }

        static bool Live(GameObject go) => _suspended == 0 && !go._destroyed && go.scene.IsValid();

        #region Activation

        public static void ComponentAdded(Component c)
        {
            if (c is Behaviour b)
            {
                _behaviours.Add(b);
                Apply(b);
            }
        }

        /// Children come before their parent, so that a parent's Awake finds its children awake
        /// (a pawn sets up its ragdoll limbs, a player view reads its camera).
        public static void RefreshActivation(GameObject go)
        {
            if (!Live(go)) return;
            foreach (var g in PostOrder(go).ToArray())
                foreach (var c in g._components.ToArray())
                    if (c is Behaviour b) Apply(b);
        }

        public static void RefreshBehaviour(Behaviour b) => Apply(b);

        public static void Activate(GameObject root) => RefreshActivation(root);

        static IEnumerable<GameObject> PostOrder(GameObject go)
        {
            foreach (var child in go.transform._children.ToArray())
                foreach (var g in PostOrder(child.gameObject))
                    yield return g;
            yield return go;
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform._children.ToArray())
                foreach (var g in Subtree(child.gameObject))
                    yield return g;
        }

        static void Apply(Behaviour b)
        {
            var go = b.gameObject;
            if (b._destroyed || !Live(go)) return;
            var active = go.activeInHierarchy;
            if (active && !b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
                if (b._destroyed) return;
                active = go.activeInHierarchy;
            }
            var want = active && b.enabled && b._awoken;
            if (want && !b._enabledNotified)
            {
                b._enabledNotified = true;
                Send(b, "OnEnable");
                if (!b._started && !_pendingStart.Contains(b)) _pendingStart.Add(b);
            }
            else if (!want && b._enabledNotified)
            {
                b._enabledNotified = false;
                Send(b, "OnDisable");
            }
            if (!active && b is MonoBehaviour mb) StopAllCoroutines(mb);
        }

        #endregion

        #region Messages

        static readonly Dictionary<(Type, string), Action<object>> _calls = new Dictionary<(Type, string), Action<object>>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name, Type[] args)
        {
            var key = (type, name + args.Length);
            if (_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                if (m != null) break;
            }
            return _methods[key] = m;
        }

        static Action<object> Call(Type type, string name)
        {
            if (_calls.TryGetValue((type, name), out var a)) return a;
            var m = FindMethod(type, name, Type.EmptyTypes);
            if (m != null)
            {
                var p = Expression.Parameter(typeof(object));
                var body = Expression.Call(Expression.Convert(p, m.DeclaringType), m);
                Expression call = m.ReturnType == typeof(IEnumerator)
                    ? Expression.Call(typeof(Engine).GetMethod(nameof(StartReturned), BindingFlags.Static | BindingFlags.NonPublic), p, body)
                    : (Expression)body;
                a = Expression.Lambda<Action<object>>(call, p).Compile();
            }
            return _calls[(type, name)] = a;
        }

        static void StartReturned(object owner, IEnumerator routine)
        {
            if (routine != null && owner is MonoBehaviour mb) StartCoroutine(mb, routine);
        }


        public static void Send(Behaviour b, string name)
        {
            var a = Call(b.GetType(), name);
            if (a == null) return;
            try { a(b); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static void Send(Component c, string name, object arg)
        {
            // Only a method with exactly one parameter is matched here. Unity's SendMessage also
            // calls a method of that name that takes no parameters, dropping the argument.
            var m = FindMethod(c.GetType(), name, new[] { typeof(object) });
            if (m == null) return;
            try { m.Invoke(c, new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// Sends a message to every enabled behaviour on a GameObject (Unity's SendMessage).
        public static void SendToObject(GameObject go, string name, object arg)
        {
            // Disabled behaviours are skipped here, and so are behaviours not yet enabled, and a
            // message that no method takes passes silently. Unity's SendMessage also reaches
            // disabled scripts, and by default it logs an error when nothing receives the message.
            foreach (var c in go._components.ToArray())
                if (c is Behaviour b && b._enabledNotified && !b._destroyed)
                    Send(b, name, arg);
        }

        static void SendAll(string name, Func<Behaviour, bool> filter = null)
        {
            foreach (var b in _behaviours.ToArray())
            {
                if (b._destroyed || !b._enabledNotified || !b._started) continue;
                if (filter != null && !filter(b)) continue;
                Send(b, name);
            }
        }

        static void RunPendingStarts()
        {
            while (_pendingStart.Count > 0)
            {
                var batch = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (var b in batch)
                {
                    if (b._destroyed || b._started) continue;
                    if (!b._enabledNotified) continue;
                    b._started = true;
                    Send(b, "Start");
                }
            }
        }

        #endregion

        #region Frame

        public static void Frame()
        {
            Input.BeginFrame();
            Time.BeginFrame();
            RunPendingStarts();
            while (Time.NextFixedStep())
            {
                RunPendingStarts();
                SendAll("FixedUpdate");
                PhysicsStep?.Invoke();
                Time.EndFixedStep();
            }
            SendAll("Update");
            ResumeCoroutines(c => c.Waiting == null && c.WaitFrame < Time.frameCount
                                  || c.Waiting is WaitForSeconds && Time.time >= c.WaitUntil
                                  || c.Waiting is Coroutine other && other.Done
                                  || !(c.Waiting is YieldInstruction) && c.Waiting != null && c.WaitFrame < Time.frameCount);
            SendAll("LateUpdate");
            ProcessDestroys();
            if (PendingLoad >= 0)
            {
                var index = PendingLoad;
                PendingLoad = -1;
                LoadScene(index);
            }
        }

        #endregion

        #region Coroutines

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { Owner = owner };
            c.Stack.Push(routine);
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (true)
            {
                if (c.Done) return;
                var top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.Done) return;
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { c.Stack.Push(nested); continue; }
                c.Waiting = y;
                c.WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.WaitUntil = Time.time + w.Seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.Done = true;
            _coroutines.Remove(c);
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (c.Done) continue;
                if (!c.Owner || !c.Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (ready(c)) Advance(c);
            }
        }

        public static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in _coroutines.ToArray())
                if (ReferenceEquals(c.Owner, owner)) Finish(c);
        }

        #endregion

        #region Destruction

        public static void ScheduleDestroy(Object obj, float t) =>
            _pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + t));

        static void ProcessDestroys()
        {
            var due = _pendingDestroy.Where(p => p.Value <= Time.timeAsDouble).ToArray();
            foreach (var p in due)
            {
                _pendingDestroy.Remove(p);
                if (p.Key) DestroyNow(p.Key);
            }
        }

        public static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = Subtree(go).ToArray();
                var behaviours = all.SelectMany(g => g._components).OfType<Behaviour>().ToArray();
                foreach (var b in behaviours)
                    if (b._enabledNotified && !b._destroyed) { b._enabledNotified = false; Send(b, "OnDisable"); }
                foreach (var b in behaviours)
                    if (b._awoken && !b._destroyed) Send(b, "OnDestroy");
                foreach (var g in all)
                {
                    foreach (var c in g._components) Forget(c);
                    g._destroyed = true;
                    _objects.Remove(g);
                }
                var parent = go.transform._parent;
                if (parent != null) parent._children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && !b._destroyed)
                {
                    if (b._enabledNotified) { b._enabledNotified = false; Send(b, "OnDisable"); }
                    if (b._awoken) Send(b, "OnDestroy");
                }
                Forget(c);
                c.gameObject._components.Remove(c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c._destroyed = true;
            if (c is Behaviour b)
            {
                _behaviours.Remove(b);
                _pendingStart.Remove(b);
                if (b is MonoBehaviour mb) StopAllCoroutines(mb);
            }
        }


        #endregion

        #region Finding

        public static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in _objects.ToArray())
            {
                if (go._destroyed) continue;
                if (!includeInactive && (!go.scene.IsValid() || !go.activeInHierarchy)) continue;
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (var c in go._components)
                    if (!c._destroyed && type.IsInstanceOfType(c))
                        yield return c;
            }
        }

        #endregion

        #region Scenes

        public static void LoadScene(int index)
        {
            var info = SceneRegistry.Get(index);
            foreach (var go in _objects.ToArray())
                if (!go._destroyed && go.transform.parent == null && go._scene.IsValid() && go._scene.handle != Scene.DontDestroyOnLoadScene.handle)
                    DestroyNow(go);
            ActiveScene = new Scene(_nextSceneHandle++, info.Name);
            using (Suspend())
                info.Build();
            foreach (var go in _objects.ToArray())
                if (!go._destroyed && go.transform.parent == null && go._scene.handle == ActiveScene.handle)
                    Activate(go);
            foreach (var b in _behaviours.ToArray())
                if (b._enabledNotified && !b._destroyed)
                    Send(b, "OnLevelWasLoaded", index);
        }

        #endregion
    }
}
