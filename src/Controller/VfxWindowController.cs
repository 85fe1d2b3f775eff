/*
 * Binds the window's mediator to the multiplayer, runtime-links and resources models taken from
 * Core, adding no start or destroy logic of its own.
 */
using Core;
using Model;
using View;

namespace Controller
{
    public class VfxWindowController : OneMediationController
        <Mediator.VfxWindowMediator,
            VfxWindow>
    {
        public VfxWindowController(ICoreProvider coreProvider) : base(coreProvider)
        {
        }

        public override void OnBind()
        {
            base.OnBind();
            
            Mediator.BindModel(
                Core.GetModel<MultiplayerModel>(),
                Core.GetModel<RuntimeLinksModel>(),
                Core.GetModel<ResourcesModel>()
            );
        }
    }
}
