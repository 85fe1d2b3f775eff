/*
 * Window controller that keeps its mediator on a view suited to the device orientation. After
 * start it listens for orientation changes. When the new orientation is landscape or portrait and
 * some TView supports it, the controller runs OnDestroy, OnBind and OnStart again. That rebuild
 * fetches the model again, and CreateMediator picks a view for the current orientation.
 */
using System;
using Core;
using Mediator;
using Model;
using UnityEngine;
using View;

namespace Controller
{
    public abstract class WindowControllerBase<TMediator, TView, TModel> : OneMediationController<TMediator, TView, TModel>
        where TMediator : MediatorBase<TView> 
        where TView : WindowBase
        where TModel : ModelBase
    {
        public WindowControllerBase(ICoreProvider coreProvider)
            : base(coreProvider)
        {
        }

        public override void OnStart()
        {
            base.OnStart();
            // Subscribed after base.OnStart, so the mediator already exists before an orientation
            // change can rebuild it.
            Core.Context.InputContext.OnDeviceOrientationChanged += ReinitController;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Core.Context.InputContext.OnDeviceOrientationChanged -= ReinitController;
        }

        private void ReinitController(DeviceOrientation newOrientation)
        {
            // Either landscape orientation matches a landscape view and either portrait orientation
            // matches a portrait view. Anything else returns here and keeps the current mediator.
            if (FindView<TView>(v => v.SupportLandscape && (newOrientation == DeviceOrientation.LandscapeLeft || newOrientation == DeviceOrientation.LandscapeRight) || v.SupportPortrait && (newOrientation == DeviceOrientation.Portrait || newOrientation == DeviceOrientation.PortraitUpsideDown)) == null)
            {
                Utils.Log.W("Can't find view for device orientation {0}, abort reiniting window", newOrientation);
                return;
            }
            if (newOrientation == DeviceOrientation.FaceDown || newOrientation == DeviceOrientation.FaceUp)
            {
                return;
            }

            // OnDestroy removes this handler and OnStart adds it back, so one handler stays
            // registered across the rebuild. The old mediator is destroyed before the new one is
            // created.
            OnDestroy();
            OnBind();
            OnStart();
        }

        protected override void CreateMediator()
        {
            var orientation = Core.Context.InputContext.DeviceOrientation;
            Utils.Log.D("Orientation updated, current: {0}", orientation);
            // Uses the same match rule as ReinitController. When no view matches (e.g. the device
            // lies flat or its orientation is unknown), any available view is taken instead.
            var view = FindView<TView>(v => v.SupportLandscape && (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) || v.SupportPortrait && (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown))
                ?? FindView<TView>(v => true);
            Utils.Log.D("Selected {0} (lanscape support? {1}; portrait support? {2}) window for controller {3}", view.name, view.SupportLandscape, view.SupportPortrait, GetType().Name);
            // TMediator needs a constructor taking the chosen view and the model, as in the base
            // class.
            Mediator = (TMediator)Activator.CreateInstance(typeof(TMediator), view, Model);
        }
    }

}
