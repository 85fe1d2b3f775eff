// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, EventSystem (current, selection),
// event data, the pointer/drag handler interfaces, input modules, EventTrigger and ExecuteEvents.
// Nothing raycasts here: the host (or a test) delivers pointer events to a GameObject's
// components, e.g. with ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// EventSystem adds itself to a static list on enable and removes itself on disable, so current
    /// is whichever enabled system came first; event data built without a system falls back to
    /// current to find its input module.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public int pixelDragThreshold = 10;

        private BaseInputModule m_InputModule;

        // The first enabled EventSystem, as in Unity.
        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;

        /// <summary>
        /// Unlike Unity, where this stays null until an update finds a module, this stub adds a
        /// StandaloneInputModule the first time it is read on an object that has no
        /// BaseInputModule.
        /// </summary>
        public BaseInputModule currentInputModule
        {
            get
            {
                if (m_InputModule == null)
                    m_InputModule = GetComponent<BaseInputModule>() ?? gameObject.AddComponent<StandaloneInputModule>();
                return m_InputModule;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }
    }

    public class BaseInput : UIBehaviour
    {
        public virtual Vector2 mousePosition => Input.mousePosition;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        private BaseInput m_Input;

        public BaseInput input
        {
            get
            {
                if (m_Input == null)
                    m_Input = GetComponent<BaseInput>() ?? gameObject.AddComponent<BaseInput>();
                return m_Input;
            }
        }
    }

    /// <summary>
    /// This stub module reads no input and sends no events, unlike Unity's, which processes mouse,
    /// touch and navigation every frame.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule
    {
    }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public BaseInputModule currentInputModule => (m_EventSystem ?? EventSystem.current)?.currentInputModule;
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);

        // Calls the handler on every active and enabled component of the object that implements it;
        // true if any did.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return false;
            bool handled = false;
            foreach (var component in target.GetComponents<Component>())
            {
                if (!(component is T handler))
                    continue;
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    continue;
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); } // as the engine does: logged, the next handler still runs
                handled = true;
            }
            return handled;
        }
    }

    // Values as in Unity.
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        BeginDrag = 13,
        EndDrag = 14
    }

    public class EventTrigger : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        // Entries are added at run time; a clone starts with none (Unity drops runtime listeners).
        private List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get { return m_Delegates ?? (m_Delegates = new List<Entry>()); }
            set { m_Delegates = value; }
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            // A copy, so callbacks may edit the list.
            foreach (var entry in triggers.ToArray())
            {
                if (entry.eventID == id && entry.callback != null)
                    entry.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
        public virtual void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);
    }
}
