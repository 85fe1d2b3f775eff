/*
 * Same lifecycle as the two-parameter version, plus a model. OnBind fetches TModel from the core
 * provider and then calls CreateMediator, which builds TMediator from the first TView and that
 * model. CreateMediator is virtual, so subclasses can choose the view differently.
 */
using System;
using Core;
using Mediator;
using Model;
using View;

namespace Controller
{

    public abstract class OneMediationController<TMediator, TView, TModel> : ControllerBase
        where TMediator : MediatorBase<TView>
        where TView : View.ViewBase
        where TModel : ModelBase
    {
        public OneMediationController(ICoreProvider coreProvider)
            : base(coreProvider)
        {
        }

        protected TMediator Mediator { get; set; }

        protected TModel Model { get; private set; }

        public override void OnBind()
        {
            base.OnBind();
            // Must run before CreateMediator, which passes Model to the mediator's constructor.
            Model = Core.GetModel<TModel>();
            CreateMediator();
        }

        protected virtual void CreateMediator()
        {
            Mediator = (TMediator)Activator.CreateInstance(typeof(TMediator), FindView<TView>(), Model);
        }

        public override void OnStart()
        {
            base.OnStart();
            Mediator.OnStart();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Mediator.OnDestroy();
        }

    }
}
