// Stand-in for the Unity engine (UnityEngine.UI.dll): the event system, input modules and handler interfaces.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public interface IEventSystemHandler { }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped, so this data keeps no link to it, unlike Unity,
        /// whose BaseEventData stores it and reaches the current input module and selected object
        /// through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
        /// <summary>
        /// Nothing here can set used to true, since there is no Use method as in Unity, so it
        /// always reads false.
        /// </summary>
        public bool used { get; private set; }
        public void Reset() => used = false;
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => !this;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);
        public static readonly EventFunction<ICancelHandler> cancelHandler = (h, d) => h.OnCancel(d);
        public static readonly EventFunction<IMoveHandler> moveHandler = (h, d) => h.OnMove((AxisEventData)d);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);

        static IEnumerable<T> Handlers<T>(GameObject target) where T : IEventSystemHandler =>
            target == null || !target.activeInHierarchy
                ? Enumerable.Empty<T>()
                : target.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>();

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target).ToArray();
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return handlers.Length > 0;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Any();

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        [SerializeField] GameObject m_FirstSelected;
        public bool sendNavigationEvents = true;
        GameObject _selected;
        bool _selecting;
        BaseInputModule _currentModule;

        public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
        public GameObject currentSelectedGameObject => _selected;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selecting = true;
            // Only the newly selected object gets an event here, unlike Unity, which first sends
            // OnDeselect to the previously selected object.
            if (selected != _selected)
            {
                _selected = selected;
                ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.selectHandler);
            }
            _selecting = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            if (_currentModule != null)
            {
                _currentModule.DeactivateModule();
                _currentModule = null;
            }
            if (current == this) current = null;
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            var modules = GetComponents<BaseInputModule>().Where(m => m.IsActive()).ToArray();
            var changed = false;
            foreach (var module in modules)
            {
                if (module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    if (_currentModule != module)
                    {
                        ChangeModule(module);
                        changed = true;
                    }
                    break;
                }
            }
            if (_currentModule == null)
                foreach (var module in modules)
                    if (module.IsModuleSupported())
                    {
                        ChangeModule(module);
                        changed = true;
                        break;
                    }
            if (!changed && _currentModule != null) _currentModule.Process();
        }

        void ChangeModule(BaseInputModule module)
        {
            if (_currentModule == module) return;
            if (_currentModule != null) _currentModule.DeactivateModule();
            if (module != null) module.ActivateModule();
            _currentModule = module;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        EventSystem _eventSystem;
        BaseEventData _baseEventData;
        AxisEventData _axisEventData;

        protected EventSystem eventSystem => _eventSystem;

        protected override void OnEnable()
        {
            base.OnEnable();
            _eventSystem = GetComponent<EventSystem>();
        }

        public abstract void Process();
        public virtual bool IsModuleSupported() => true;
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (_baseEventData == null) _baseEventData = new BaseEventData(eventSystem);
            _baseEventData.Reset();
            return _baseEventData;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (_axisEventData == null) _axisEventData = new AxisEventData(eventSystem);
            _axisEventData.Reset();
            _axisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return _axisEventData;
        }

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        /// <summary>
        /// Empty in this stub, unlike Unity, whose version passes the pointer's current raycast
        /// target to its enter and exit handling.
        /// </summary>
        protected virtual void ProcessMove(PointerEventData pointerEvent) { }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Unity's Process also sends move, submit and cancel events and handles the mouse, but
        /// here it only calls the method below, so this module delivers no input events.
        /// </summary>
        public override void Process() => SendUpdateEventToSelectedObject();

        /// <summary>
        /// No update-selected handlers run here, unlike Unity, so the result is always false,
        /// whether or not something is selected.
        /// </summary>
        protected bool SendUpdateEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null) return false;
            var data = GetBaseEventData();
            return data.used;
        }
    }
}
