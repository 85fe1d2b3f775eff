/*
 * Turns Unity EventSystem pointer and drag callbacks into plain C# events, so other code can
 * subscribe without implementing the handler interfaces. Each callback raises two events: a
 * parameterless one first, then an Ex variant that receives the event data. ClearCallbacks drops
 * every subscriber at once. Callbacks only arrive when the scene has an EventSystem and this
 * object has something raycasts can hit, such as a UI Graphic.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace View
{
    public class EventListener :
        MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler,
        IPointerUpHandler,
        IBeginDragHandler,
        IEndDragHandler,
        IDragHandler,
        IDropHandler
    {
        /// <summary>
        /// Each gesture has a pair of events. The plain one suits listeners that only need to know
        /// the gesture happened. The Ex one passes the data typed as BaseEventData, which a
        /// listener can cast back to PointerEventData for position or button.
        /// </summary>
        public event Action OnPointerEnterHandler;
        public event Action<BaseEventData> OnPointerEnterExHandler;
        public event Action OnPointerExitHandler;
        public event Action<BaseEventData> OnPointerExitExHandler;
        public event Action OnPointerDownHandler;
        public event Action<BaseEventData> OnPointerDownExHandler;
        public event Action OnPointerUpHandler;
        public event Action<BaseEventData> OnPointerUpExHandler;
        public event Action OnBeginDragHandler;
        public event Action<BaseEventData> OnBeginDragExHandler;
        public event Action OnEndDragHandler;
        public event Action<BaseEventData> OnEndDragExHandler;
        public event Action OnDragHandler;
        public event Action<BaseEventData> OnDragExHandler;
        public event Action OnDropHandler;
        public event Action<BaseEventData> OnDropExHandler;



        /// <summary>
        /// In every handler the plain event fires before the Ex event. If a plain subscriber
        /// throws, the Ex event is not raised for that callback.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (this.OnPointerEnterHandler != null)
            {
                this.OnPointerEnterHandler();
            }
            if (this.OnPointerEnterExHandler != null)
            {
                this.OnPointerEnterExHandler(eventData);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (this.OnPointerExitHandler != null)
            {
                this.OnPointerExitHandler();
            }
            if (this.OnPointerExitExHandler != null)
            {
                this.OnPointerExitExHandler(eventData);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (this.OnPointerDownHandler != null)
            {
                this.OnPointerDownHandler();
            }
            if (this.OnPointerDownExHandler != null)
            {
                this.OnPointerDownExHandler(eventData);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (this.OnPointerUpHandler != null)
            {
                this.OnPointerUpHandler();
            }
            if (this.OnPointerUpExHandler != null)
            {
                this.OnPointerUpExHandler(eventData);
            }
        }

        /// <summary>
        /// Unity sends begin-drag and end-drag only to objects that also implement IDragHandler.
        /// This class does, so a drag yields OnBeginDrag, repeated OnDrag, then OnEndDrag.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (this.OnBeginDragHandler != null)
            {
                this.OnBeginDragHandler();
            }
            if (this.OnBeginDragExHandler != null)
            {
                this.OnBeginDragExHandler(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (this.OnEndDragHandler != null)
            {
                this.OnEndDragHandler();
            }
            if (this.OnEndDragExHandler != null)
            {
                this.OnEndDragExHandler(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (this.OnDragHandler != null)
            {
                this.OnDragHandler();
            }
            if (this.OnDragExHandler != null)
            {
                this.OnDragExHandler(eventData);
            }
        }

        /// <summary>
        /// Unity delivers OnDrop to the object under the pointer when a drag ends, not to the
        /// dragged object. A drop target gets this callback while the drag source gets OnEndDrag.
        /// </summary>
        public void OnDrop(PointerEventData eventData)
        {
            if (this.OnDropHandler != null)
            {
                this.OnDropHandler();
            }
            if (this.OnDropExHandler != null)
            {
                this.OnDropExHandler(eventData);
            }
        }

        /// <summary>
        /// Setting the events to null removes subscribers added anywhere, not just by the caller.
        /// Call this before reusing the object so old listeners stop firing.
        /// </summary>
        public void ClearCallbacks()
        {
            this.OnPointerEnterHandler = null;
            this.OnPointerEnterExHandler = null;
            this.OnPointerExitHandler = null;
            this.OnPointerExitExHandler = null;
            this.OnPointerDownHandler = null;
            this.OnPointerDownExHandler = null;
            this.OnPointerUpHandler = null;
            this.OnPointerUpExHandler = null;
            this.OnBeginDragHandler = null;
            this.OnBeginDragExHandler = null;
            this.OnEndDragHandler = null;
            this.OnEndDragExHandler = null;
            this.OnDragHandler = null;
            this.OnDragExHandler = null;
            this.OnDropHandler = null;
            this.OnDropExHandler = null;
        }
    }
}
