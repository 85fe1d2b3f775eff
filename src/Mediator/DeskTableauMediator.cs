/*
 * Wraps a player desk tableau view: it forwards pointer, drag and drop events to the view. It asks
 * the view to re-lay its cards when the GUI root size changes, after a successful drag, or when
 * new gaps are set. The GameSessionModel has to be bound before OnStart, which registers the size
 * callback that OnDestroy removes.
 */
using System;
using Model;
using View;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mediator
{
    public class DeskTableauMediator : TableauMediatorBase<DeskTableauView>
    {
        private GameSessionModel session;

        public DeskTableauMediator(DeskTableauView view) : base(view)
        {
        }

        public DeskTableauView TableauView
        {
            get { return View; }
        }

        /// <summary>
        /// These events store nothing here; handlers are added to and removed from the view's own
        /// events.
        /// </summary>
        public event Action<BaseEventData> Drop
        {
            add => View.Drop += value;
            remove => View.Drop -= value;
        }

        public event Action PointerEnter
        {
            add => View.PointerEnter += value;
            remove => View.PointerEnter -= value;
        }

        public event Action PointerExit
        {
            add => View.PointerExit += value;
            remove => View.PointerExit -= value;
        }

        public event Action PointerDown
        {
            add => View.PointerDown += value;
            remove => View.PointerDown -= value;
        }

        public event Action PointerUp
        {
            add { View.PointerUp += value; }
            remove { View.PointerUp -= value; }
        }

        public event Action<BaseEventData> BeginDrag
        {
            add => View.BeginDrag += value;
            remove => View.BeginDrag -= value;
        }

        public float CurrentGap
        {
            get { return View.CurrentGap; }
        }

        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);
            if (model is GameSessionModel)
            {
                session = model as GameSessionModel;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Registration and removal build the property key the same way and pass the same
            // method, so OnDestroy undoes exactly this callback.
            session.AddUpdateCallback(
                ReflectionHelper.GetPropertyName<Vector2>(() => session.GuiRootRelativeSize),
                RootSizeUpdated);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            session.RemoveUpdateCallback(
                ReflectionHelper.GetPropertyName<Vector2>(() => session.GuiRootRelativeSize),
                RootSizeUpdated);
        }

        private void RootSizeUpdated(ModelChangedEventArgs obj)
        {
            View.SheduleCardsUpdate(ETableauUpdate.Default);
        }

        public void OnDragSuccess()
        {
            View.SheduleCardsUpdate(ETableauUpdate.Default);
        }

        /// <summary>
        /// Both gaps are assigned before the relayout is scheduled, so it sees the new values
        /// together.
        /// </summary>
        public void SetGaps(float closedGap, float openedGap)
        {
            View.ClosedCardsGap = closedGap;
            View.OpenedCardsGap = openedGap;
            View.SheduleCardsUpdate(ETableauUpdate.Default);
        }
    }
}
