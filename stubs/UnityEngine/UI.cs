// Stand-in for the Unity engine (UnityEngine.UI.dll): canvas, graphics, selectables and layout data.
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// A screen-space canvas covers its camera's viewport (or the screen), at the scaler's scale.
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float scaleFactor = 1f;

        void Update()
        {
            if (renderMode == RenderMode.WorldSpace || !(transform is RectTransform rect)) return;
            var size = worldCamera != null ? worldCamera.pixelRect.size : new Vector2(Screen.width, Screen.height);
            var scaler = GetComponent<UI.CanvasScaler>();
            rect.sizeDelta = size / Mathf.Max(0.01f, scaler != null ? scaler.scaleFactor : scaleFactor);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var scaler = rect.GetComponent<UI.CanvasScaler>();
            localPoint = (screenPoint - (cam != null ? cam.pixelRect.center : (Vector2)rect.position)) /
                (scaler != null ? Mathf.Max(0.01f, scaler.scaleFactor) : 1f);
            // Always true here, and the rect's rotation, pivot and scale are ignored. Unity
            // returns false when the screen ray misses the rectangle's plane, and it converts into
            // the rect's own space.
            return true;
        }
    }

    /// Immediate-mode GUI: draws nothing in the stand-in.
    public static class GUI
    {
        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object { }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        static readonly Material DefaultMaterial = new Material((Shader)null) { name = "Default UI Material" };
        public virtual Material material { get => m_Material != null ? m_Material : DefaultMaterial; set => m_Material = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public TextAnchor alignment;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    /// Navigation follows the explicit neighbours only: the stand-in has no layout to search.
    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler
    {
        [SerializeField] Navigation m_Navigation;
        [SerializeField] bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>
        /// Only the flag counts here, while Unity also gives false when a parent CanvasGroup blocks
        /// interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        Selectable Explicit(Selectable s) =>
            m_Navigation.mode == Navigation.Mode.Explicit && s != null && s.IsActive() ? s : null;

        public virtual Selectable FindSelectableOnLeft() => Explicit(m_Navigation.selectOnLeft);
        public virtual Selectable FindSelectableOnRight() => Explicit(m_Navigation.selectOnRight);
        public virtual Selectable FindSelectableOnUp() => Explicit(m_Navigation.selectOnUp);
        public virtual Selectable FindSelectableOnDown() => Explicit(m_Navigation.selectOnDown);

        void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) EventSystem.current?.SetSelectedGameObject(sel.gameObject, eventData);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        /// <summary>
        /// Empty here, while Unity's Selectable switches to its selected colour or sprite.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
    }

    public class Button : Selectable, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] Direction m_Direction;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public Direction direction { get => m_Direction; set => m_Direction = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, false); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, false); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, false); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        float StepSize => m_WholeNumbers ? 1 : (m_MaxValue - m_MinValue) * 0.1f;
        bool Horizontal => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
        bool Reversed => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        /// <summary>
        /// Unity also moves the fill and handle here. The stub has no visuals, so it only stores
        /// the value and fires the event.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback)
        {
            var v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (Horizontal && FindSelectableOnLeft() == null) Set(Reversed ? value + StepSize : value - StepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Right:
                    if (Horizontal && FindSelectableOnRight() == null) Set(Reversed ? value - StepSize : value + StepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Up:
                    if (!Horizontal && FindSelectableOnUp() == null) Set(Reversed ? value - StepSize : value + StepSize, true);
                    else base.OnMove(eventData);
                    break;
                case MoveDirection.Down:
                    if (!Horizontal && FindSelectableOnDown() == null) Set(Reversed ? value + StepSize : value - StepSize, true);
                    else base.OnMove(eventData);
                    break;
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1;
    }

    /// <summary>
    /// Empty in this stub, so nothing arranges the children, while Unity's grid lays them out in
    /// cells.
    /// </summary>
    public class GridLayoutGroup : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// A plain field that Canvas and RectTransformUtility use as it is. Unity's scaler computes
        /// its factor from the screen size in its scaling modes.
        /// </summary>
        public float scaleFactor = 1f;
    }

    public class Outline : UIBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new Vector2(1, -1);
    }
}
