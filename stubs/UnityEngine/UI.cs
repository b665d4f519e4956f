// Stand-in for the Unity engine: UnityEngine.UI (graphics, buttons, toggles, fields, sliders, scroll views, layout); values are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the values set on UI components and draws nothing. Toggles, input fields and sliders
    /// fire their events from setters only when the value really changes, and ScrollRect fires from
    /// LateUpdate when the content's bounds in the view have moved. A toggle that turns on inside
    /// an active group turns the group's other registered toggles off, and a toggle registers only
    /// while it is active. Text sizes are rough estimates from character and line counts.
    /// RectOffset here carries only top and bottom, unlike Unity's, which also has left and right.
    /// </summary>
    public class RectOffset
    {
        public int top { get; set; }

        public int bottom { get; set; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A plain size estimate for text: half the font size per character, 1.2 times it per line; rich-text tags are left out.</summary>
    internal static class TextEstimate
    {
        public static float Width(string text, float fontSize)
        {
            return Lines(text).Max(l => l.Length) * fontSize * 0.5f;
        }

        public static float Height(string text, float fontSize)
        {
            return string.IsNullOrEmpty(text) ? 0f : Lines(text).Length * fontSize * 1.2f;
        }

        private static string[] Lines(string text)
        {
            return Regex.Replace(text ?? "", "<[^>]*>", "").Split('\n');
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public Material material { get; set; }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }

        /// <summary>Gives the rectangle the sprite's own size in pixels.</summary>
        public void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.anchorMax = rectTransform.anchorMin;
                rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
    }

    public class RawImage : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";

        public int fontSize { get; set; } = 14;

        public float preferredWidth
        {
            get { return TextEstimate.Width(text, fontSize); }
        }

        public float preferredHeight
        {
            get { return TextEstimate.Height(text, fontSize); }
        }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }

        public Sprite pressedSprite { get; set; }

        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private Graphic target;

        public bool interactable { get; set; } = true;

        public SpriteState spriteState { get; set; }

        /// <summary>The graphic that shows the state; when none was set, the Graphic on the same object, as the editor sets it up.</summary>
        public Graphic targetGraphic
        {
            get { return target != null ? target : GetComponent<Graphic>(); }
            set { target = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;
        private ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set { SetToggleGroup(value, true); }
        }

        /// <summary>Setting a new value fires onValueChanged; in a group, turning on turns the others off.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }

                on = value;
                if (toggleGroup != null && toggleGroup.isActiveAndEnabled && IsActive())
                {
                    if (on || (!toggleGroup.AnyTogglesOn() && !toggleGroup.allowSwitchOff))
                    {
                        on = true;
                        toggleGroup.NotifyToggleOn(this);
                    }
                }

                onValueChanged.Invoke(on);
            }
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (toggleGroup != null)
            {
                toggleGroup.UnregisterToggle(this);
            }

            if (setMemberValue)
            {
                toggleGroup = newGroup;
            }

            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
                if (isOn)
                {
                    newGroup.NotifyToggleOn(this);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(toggleGroup, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle))
            {
                toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            toggles.Remove(toggle);
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (var other in toggles.ToArray())
            {
                if (other == toggle)
                {
                    continue;
                }

                other.isOn = false;
            }
        }

        public bool AnyTogglesOn()
        {
            return toggles.Any(t => t.isOn);
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string current = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        /// <summary>Setting a new text fires onValueChanged.</summary>
        public string text
        {
            get { return current; }
            set
            {
                var newText = value ?? "";
                if (current == newText)
                {
                    return;
                }

                current = newText;
                onValueChanged.Invoke(current);
            }
        }

        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            isFocused = true;
        }

        /// <summary>Ends editing: fires onEndEdit with the text when the field was focused.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }

            isFocused = false;
            onEndEdit.Invoke(current);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;
        private float min;
        /// <summary>
        /// The range stays fixed at 0 to 1 in this stub, because nothing can change min or max,
        /// unlike Unity, where minValue and maxValue can be set.
        /// </summary>
        private float max = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>Kept between minValue and maxValue; a new value fires onValueChanged.</summary>
        public float value
        {
            get { return current; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            var v = Mathf.Clamp(input, min, max);
            if (current == v)
            {
                return;
            }

            current = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
    }

    /// <summary>
    /// Scrolls its content inside the viewport. The normalized positions are worked out from where the content's
    /// rectangle lies in the viewport's, as the engine does; onValueChanged fires in LateUpdate when that changed.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector4? previous;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        /// <summary>
        /// Does nothing in this stub, which keeps no scroll velocity, unlike Unity, where this sets
        /// the velocity to zero.
        /// </summary>
        public void StopMovement()
        {
        }

        private RectTransform ViewRect
        {
            get { return viewport != null ? viewport : transform as RectTransform; }
        }

        /// <summary>The content's and the view's lowest corner and size along an axis, in the view's space.</summary>
        private void Bounds(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            var view = ViewRect.rect;
            viewMin = axis == 0 ? view.xMin : view.yMin;
            viewSize = axis == 0 ? view.width : view.height;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            var a = ViewRect.InverseTransformPoint(corners[0]);
            var b = ViewRect.InverseTransformPoint(corners[2]);
            var lo = axis == 0 ? Mathf.Min(a.x, b.x) : Mathf.Min(a.y, b.y);
            var hi = axis == 0 ? Mathf.Max(a.x, b.x) : Mathf.Max(a.y, b.y);
            contentMin = lo;
            contentSize = hi - lo;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (content == null)
            {
                return 0f;
            }

            Bounds(axis, out var contentMin, out var contentSize, out var viewMin, out var viewSize);
            if (contentSize <= viewSize)
            {
                return viewMin > contentMin ? 1f : 0f;
            }

            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (content == null)
            {
                return;
            }

            Bounds(axis, out var contentMin, out var contentSize, out var viewMin, out var viewSize);
            var hiddenLength = contentSize - viewSize;
            if (hiddenLength <= 0f)
            {
                return;
            }

            var shift = viewMin - value * hiddenLength - contentMin;
            if (Mathf.Abs(shift) > 0.01f)
            {
                var p = content.anchoredPosition;
                content.anchoredPosition = axis == 0 ? new Vector2(p.x + shift, p.y) : new Vector2(p.x, p.y + shift);
            }
        }

        protected virtual void LateUpdate()
        {
            if (content == null)
            {
                return;
            }

            Bounds(0, out var xMin, out var width, out _, out _);
            Bounds(1, out var yMin, out var height, out _, out _);
            var now = new Vector4(xMin, yMin, width, height);
            if (previous == null || !previous.Value.Equals(now))
            {
                previous = now;
                onValueChanged.Invoke(normalizedPosition);
            }
        }
    }

    /// <summary>
    /// Layout groups here only keep their settings and never place or size their children, unlike
    /// Unity, where they arrange the child RectTransforms.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }
    }
}
