// Stand-in for Unity's UGUI interactive widgets (UnityEngine.UI): Selectable, Button, Toggle,
// Slider, InputField and ScrollRect. They hold their state and raise their events; pointer events
// reach them through the EventSystems handler interfaces (the host taps by calling them).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Widgets keep their values in fields and raise onClick or onValueChanged only when a pointer
    /// handler is called on them or a value setter sees a real change.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        // Unity's editor wires the target graphic to the object's own graphic when the widget is
        // added; here that happens on Awake.
        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
                m_TargetGraphic = GetComponent<Graphic>();
        }

        /// <summary>
        /// Only the flag is read here, unlike Unity, which also needs every parent CanvasGroup to
        /// allow interaction.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        /// <summary>
        /// Does nothing in this stub, unlike Unity's, which selects the widget and runs its colour
        /// or sprite transition.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private readonly ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;

        /// <summary>
        /// Any click invokes onClick here, since this event data has no button; Unity's acts only
        /// on the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField] private bool m_IsOn;

        private readonly UnityEvent<bool> m_OnValueChanged = new UnityEvent<bool>();

        public UnityEvent<bool> onValueChanged => m_OnValueChanged;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;

        private readonly UnityEvent<float> m_OnValueChanged = new UnityEvent<float>();

        public UnityEvent<float> onValueChanged => m_OnValueChanged;

        /// <summary>
        /// Changing either bound here leaves value as it is, even outside the new range; Unity's
        /// setters clamp value again and may raise onValueChanged.
        /// </summary>
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; } }

        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_WholeNumbers)
                    v = Mathf.Round(v);
                if (m_Value == v)
                    return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] protected string m_Text = "";

        private readonly UnityEvent<string> m_OnValueChanged = new UnityEvent<string>();

        public UnityEvent<string> onValueChanged => m_OnValueChanged;

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value)
                    return;
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;

        // Nothing is laid out, so the scroll position is held rather than derived from the content.
        private Vector2 m_NormalizedPosition;

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { m_NormalizedPosition = value; }
        }
    }
}
