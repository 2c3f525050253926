// Stand-in for Unity's uGUI and event system (not Unity's code), written from the game's callers:
// components that hold their values and raise their events when called; nothing is drawn or laid out.
// A click is an OnPointerClick call (a test's or the caller's): a Button raises onClick and a Toggle
// flips isOn when active and interactable; setting Toggle.isOn or a ScrollRect position raises
// onValueChanged when the value changes.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public Animator animator => GetComponent<Animator>();

        /// <summary>Whether a click reaches it: active, enabled, interactable and not inside a non-interactable CanvasGroup.</summary>
        public virtual bool IsInteractable()
        {
            // Unlike Unity, whose IsInteractable ignores whether the object is active and enabled,
            // this stub checks both; every enabled CanvasGroup up to the root is checked, and
            // ignoreParentGroups, which ends Unity's search, is not offered.
            if (!m_Interactable || !isActiveAndEnabled) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// The event data is ignored, unlike Unity, whose Button reacts only to a left-button
        /// click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, the pointer button in the event data is ignored here, unlike Unity,
            // which toggles only on a left click.
            if (IsInteractable()) isOn = !isOn;
        }
    }

    public class Scrollbar : Selectable
    {
    }

    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        private Vector2 normalizedPosition;

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        /// <summary>The viewport, or the scroll rect itself when it has none.</summary>
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        public bool horizontal
        {
            get => m_Horizontal;
            set => m_Horizontal = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set => m_VerticalScrollbar = value;
        }

        public float horizontalNormalizedPosition
        {
            get => normalizedPosition.x;
            set => SetNormalizedPosition(new Vector2(value, normalizedPosition.y));
        }

        public float verticalNormalizedPosition
        {
            get => normalizedPosition.y;
            set => SetNormalizedPosition(new Vector2(normalizedPosition.x, value));
        }

        /// <summary>
        /// The value is stored as given and the content never moves, unlike Unity, which computes
        /// the normalized position from the content and viewport bounds; Unity also raises
        /// onValueChanged in LateUpdate, while this stub raises it at once.
        /// </summary>
        private void SetNormalizedPosition(Vector2 value)
        {
            if (value.x == normalizedPosition.x && value.y == normalizedPosition.y) return;
            normalizedPosition = value;
            onValueChanged.Invoke(value);
        }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            PreferredSize
        }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;

        public FitMode horizontalFit
        {
            get => m_HorizontalFit;
            set => m_HorizontalFit = value;
        }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_PreferredHeight = -1f;

        public float preferredHeight
        {
            get => m_PreferredHeight;
            set => m_PreferredHeight = value;
        }
    }

    /// <summary>Nothing is laid out: a rebuild changes nothing.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
