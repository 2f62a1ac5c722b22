// Stand-in for the Unity engine (UnityEngine.dll): the object model, components and their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        /// <summary>
        /// Only the one-type constructor exists in this stub, while Unity's RequireComponent also
        /// takes two or three types and fills m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type type) { m_Type0 = type; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>
        /// The menu item name passed in is dropped in this stub, unlike Unity, whose ContextMenu
        /// keeps it in its menuItem field.
        /// </summary>
        public ContextMenu(string itemName) { }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }


    public class Object
    {
        static int _nextId = 1;
        readonly int _id = _nextId++;
        string _name;
        internal bool _destroyed;

        public virtual string name { get => _name ?? GetType().Name; set => _name = value; }

        public int GetInstanceID() => _id;

        public override string ToString() => this ? name + " (" + GetType().Name + ")" : "null";

        public override bool Equals(object o) => o is Object other ? this == other : o == null && !this;
        public override int GetHashCode() => _id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            var an = IsNull(a);
            var bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        #region Creation and destruction

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            Engine.ScheduleDestroy(obj, t);
        }
        /// <summary>
        /// For a child object this stub moves its whole root to the persistent scene, unlike Unity,
        /// which works only on root objects and logs a warning for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MoveToScene(SceneManagement.Scene.DontDestroyOnLoadScene);
        }

        #endregion

        #region Finding

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Engine.FindAll(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll(typeof(T), false).Cast<T>().ToArray();

        #endregion
    }

    public static class Resources
    {
        /// Includes inactive objects and prefabs, as in Unity.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindAll(typeof(T), true).Cast<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal SceneManagement.Scene _scene;

        /// <summary>
        /// A plain field here takes any value, unlike Unity, which logs an error when the layer is
        /// outside 0 to 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// A plain field here accepts any string, unlike Unity, where setting a tag that is not
        /// defined throws a UnityException.
        /// </summary>
        public string tag = "Untagged";
        public bool isStatic;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _scene = Engine.CreationScene;
            Engine.Register(this);
            _transform = new Transform();
            _transform.Attach(this);
            _components.Add(_transform);
            foreach (var type in components)
                AddComponent(type);
        }

        internal GameObject(string name, bool withTransform, SceneManagement.Scene scene)
        {
            this.name = name;
            _scene = scene;
            Engine.Register(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public SceneManagement.Scene scene => _transform.root.gameObject._scene;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

        internal bool InScene => !_destroyed && scene.IsValid();

        internal void MoveToScene(SceneManagement.Scene scene)
        {
            _scene = scene;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.RefreshActivation(this);
        }

        #region Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type.IsAbstract) return null;
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(_transform is RectTransform))
                    _transform.ConvertTo(new RectTransform());
                return _transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            Serialization.FillDefaults(c);
            _components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => _components.Where(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            CollectChildren(type, includeInactive, result);
            return result.ToArray();
        }
        void CollectChildren(Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(GetComponents(type));
            foreach (var child in _transform._children.ToArray())
                child.gameObject.CollectChildren(type, includeInactive, result);
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type)
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// The name is compared whole in this stub, so a name containing '/' is not treated as a
        /// hierarchy path as Unity does.
        /// </summary>
        public static GameObject Find(string name) =>
            Engine.AllGameObjects().FirstOrDefault(g => g.InScene && g.activeInHierarchy && g.name == name);
    }

    public class Component : Object
    {
        GameObject _gameObject;

        internal void Attach(GameObject go) => _gameObject = go;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject._transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool _awoken;
        internal bool _enabledNotified;
        internal bool _started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.RefreshBehaviour(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;

        internal void SetEnabledSilently(bool value) => _enabled = value;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);

    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Waiting;
        internal float WaitUntil;
        internal int WaitFrame;
        internal bool Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    /// Serialized fields: what the editor would have saved, copied by Instantiate.
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> Fields = new Dictionary<Type, FieldInfo[]>();

        public static FieldInfo[] SerializedFields(Type type)
        {
            if (Fields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            return Fields[type] = list.ToArray();
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Object).Assembly && t.IsValueType;
        }

        static bool IsPlainClass(Type t) =>
            t.IsClass && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t) &&
            !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        /// Serialized plain-class fields, arrays and lists are never null, as after Unity's deserialization.
        public static void FillDefaults(object target, int depth = 0)
        {
            // Nesting is cut off after depth 7 here, while Unity's serializer stops at a depth of
            // 10 and logs a warning.
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value != null)
                {
                    if (IsPlainClass(t)) FillDefaults(value, depth + 1);
                    continue;
                }
                if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t == typeof(string)) f.SetValue(target, "");
                else if (IsPlainClass(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var instance = Activator.CreateInstance(t, true);
                    FillDefaults(instance, depth + 1);
                    f.SetValue(target, instance);
                }
                else if (!IsPlainClass(t) && t.IsGenericType) f.SetValue(target, Activator.CreateInstance(t));
            }
        }

        public static object Copy(object value, Func<Object, Object> remap, int depth = 0)
        {
            if (value == null) return null;
            if (value is Object o) return remap(o);
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), remap, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(Copy(item, remap, depth + 1));
                return copy;
            }
            if (depth > 7) return value;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return value;
            var result = t.IsValueType ? value : Activator.CreateInstance(t, true);
            foreach (var f in SerializedFields(t))
                f.SetValue(result, Copy(f.GetValue(value), remap, depth + 1));
            return result;
        }
    }

    /// Instantiate: a deep copy of a hierarchy, with references into it remapped.
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (var f in AllFields(original.GetType()))
                    f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject result;
            using (Engine.Suspend())
            {
                result = CopyHierarchy(go, map, parent);
                result.name = go.name + "(Clone)";
                Object Remap(Object o) => o != null && map.TryGetValue(o, out var m) ? m : o;
                foreach (var pair in map)
                {
                    if (!(pair.Key is Component src) || src is Transform) continue;
                    foreach (var f in Serialization.SerializedFields(src.GetType()))
                        f.SetValue(pair.Value, Serialization.Copy(f.GetValue(src), Remap));
                }
                if (position.HasValue) result.transform.position = position.Value;
                if (rotation.HasValue) result.transform.rotation = rotation.Value;
            }
            Engine.Activate(result);
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map, Transform parent)
        {
            var copy = new GameObject(src.name, false, Engine.ActiveScene);
            copy._activeSelf = src._activeSelf;
            copy.layer = src.layer;
            copy.tag = src.tag;
            map[src] = copy;
            var st = src.transform;
            var t = (Transform)Activator.CreateInstance(st.GetType(), true);
            t.Attach(copy);
            copy._transform = t;
            copy._components.Add(t);
            st.CopyTo(t);
            map[st] = t;
            if (parent != null) t.SetParent(parent, false);
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                copy._components.Add(cc);
                map[c] = cc;
                Engine.ComponentAdded(cc);
            }
            foreach (var child in st._children.ToArray())
                CopyHierarchy(child.gameObject, map, t);
            return copy;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.DeclaringType != typeof(Object))
                        yield return f;
        }
    }
}
