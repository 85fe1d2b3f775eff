/*
 * Binds the GUI root view to the game session and copies each canvas relative-size value reported
 * by the mediator into session.GuiRootRelativeSize, so the session holds the latest scale of the
 * GUI root.
 */
using Core;
using Model;
using Mediator;
using UnityEngine;
using View;

namespace Controller
{
    public class GuiRootController : OneMediationController<GuiRootMediator, GuiRootView>
    {
        private GameSessionModel session;

        public GuiRootController(Core.ICoreProvider coreProvider)
            : base(coreProvider)
        {
        }

        public override void OnBind()
        {
            base.OnBind();

            session = this.Core.GetModel<GameSessionModel>();
            this.Mediator.BindModel<GameSessionModel>(session);
        }

        public override void OnStart()
        {
            base.OnStart();

            this.Mediator.CanvasRelativeSizeUpdateEvent += (s) => { session.GuiRootRelativeSize = s; };
        }
    }
}
