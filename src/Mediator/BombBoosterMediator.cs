/*
 * Flies a bomb view from start to target and passes onBombExplode to the view. When the tween
 * completes it runs the caller's OnComplete, then OnDestroy releases the view to the resources set
 * by the reflective base BindModel.
 */
using DG.Tweening;
using Model;
using UnityEngine;
using View;

namespace Mediator
{
    public class BombBoosterMediator : RuntimeMediator<BombBoosterView>
    {
        private ResourcesModel resources;

        public BombBoosterMediator(BombBoosterView view) : base(view)
        {
        }

        public void MakeEffect(Vector3 startPos, Vector3 targetPos, System.Action onBombExplode, System.Action OnComplete)
        {
            View.Show();

            var time = View.AnimateBombTo(startPos, targetPos, onBombExplode).OnComplete(() =>
            {
                OnComplete();
                OnDestroy();
            });
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            resources.ReleaseView(View);
        }
    }
}
