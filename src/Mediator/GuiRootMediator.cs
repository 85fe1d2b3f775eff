/*
 * Keeps the GUI root canvas matched to the session's device orientation and starts with every
 * window hidden. A GameSessionModel must reach BindModel before OnStart, because OnStart reads the
 * stored session to register an orientation callback and apply the current orientation. OnDestroy
 * unregisters that callback.
 */
using Model;
using System;
using View;
using UnityEngine;
using Assets.Scripts;

namespace Mediator
{
    public class GuiRootMediator : RuntimeMediator<GuiRootView>
    {
        /// <summary>
        /// Subscribers attach straight to the view's event, so the mediator keeps no handler list
        /// of its own.
        /// </summary>
        public event Action<Vector2> CanvasRelativeSizeUpdateEvent
        {
            add { View.CanvasRelativeSizeUpdateEvent += value; }
            remove { View.CanvasRelativeSizeUpdateEvent -= value; }
        }

        Model.GameSessionModel session;

        public GuiRootMediator(GuiRootView view)
            : base(view)
        {

        }

        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel<TModel>(model);
            if (model is Model.GameSessionModel)
            {
                session = model as Model.GameSessionModel;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            //wake-up all windows
            foreach (var w in View.transform.GetComponentsInChildren<WindowBase>(true))
            {
                w.Show();
            }

            //turn off all windows by-default
            foreach (var w in View.transform.GetComponentsInChildren<WindowBase>(true))
            {
                // Because true includes inactive objects, every WindowBase under the root, active
                // or not, gets Show and then Hide, with Hide last.
                w.Hide();
            }

            session.AddUpdateCallback(ReflectionHelper.GetPropertyName(() => session.DeviceOrientation), CanvasOrientationUpdated);
            View.SetCanvasOrientation(session.DeviceOrientation);
        }

        private void CanvasOrientationUpdated(ModelChangedEventArgs obj)
        {
            View.SetCanvasOrientation(session.DeviceOrientation);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Passes the same property name and method as the registration in OnStart, so this
            // call pairs with it.
            session.RemoveUpdateCallback(ReflectionHelper.GetPropertyName(() => session.DeviceOrientation), CanvasOrientationUpdated);
        }
    }


}
