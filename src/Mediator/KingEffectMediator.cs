/*
 * Shows the king effect at a position and, when its tween completes, calls OnDestroy. That
 * releases the view to the resources model set by the reflective base BindModel.
 */
using DG.Tweening;
using Model;
using UnityEngine;
using View;

namespace Mediator
{
    public class KingEffectMediator : RuntimeMediator<KingEffectView>
    {
        private ResourcesModel resources;

        public KingEffectMediator(KingEffectView view) : base(view)
        {
        }

        public void MakeEffect(Vector3 position)
        {
            View.Show();
            View.AnimateKingEffect(position).OnComplete(() => { OnDestroy(); });
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            resources.ReleaseView(View);
        }
    }
}
