/*
 * Plays the card-opening effect at a position and, when the tween completes, releases the view to
 * the ResourcesModel that BindModel stores.
 */
using DG.Tweening;
using Model;
using UnityEngine;
using View;

namespace Mediator
{
    class OpenCardVfxMediator : RuntimeMediator<OpenCardVFXView>
    {
        private ResourcesModel resources;

        public OpenCardVfxMediator(OpenCardVFXView view)
            : base(view)
        {
        }

        public override void BindModel<TModel>(TModel model)
        {
            base.BindModel(model);
            if (model is ResourcesModel)
            {
                resources = model as ResourcesModel;
            }
        }

        public void MakeEffect(Vector3 position)
        {
            View.Show();

            // The tween is not kept, so release happens only through this completion.
            View.PlayAnimation(position).OnComplete(OnDestroy);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            resources.ReleaseView(View);
        }
    }
}
