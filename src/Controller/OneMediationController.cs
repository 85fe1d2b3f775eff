/*
 * Base for controllers that own one mediator for one view. OnBind finds the first TView and
 * creates TMediator through its constructor that takes that view. OnStart and OnDestroy run the
 * base work first, then forward to the mediator.
 */
using System;
using Core;
using Mediator;
using View;

namespace Controller
{
    public abstract class OneMediationController<TMediator, TView> : ControllerBase
        where TMediator : MediatorBase<TView> 
        where TView : ViewBase
    {
        public OneMediationController(ICoreProvider coreProvider)
            : base(coreProvider)
        {
        }

        protected TMediator Mediator { get; private set; }

	    public override void OnBind()
        {
            base.OnBind();
			Mediator = (TMediator) Activator.CreateInstance(typeof(TMediator), (object)FindView<TView>());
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
