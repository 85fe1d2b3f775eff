/*
 * Places and shows the no-moves hint at a world position. Nothing here calls OnDestroy, so the
 * view returns to resources only when an owner destroys the mediator.
 */
using Model;
using UnityEngine;
using View;

namespace Mediator
{
    public class HintNoMovesMediator : RuntimeMediator<HintNoMovesView>
    {
        private ResourcesModel resources;

        public HintNoMovesMediator(HintNoMovesView view) : base(view)
        {
        }

        public void MakeEffect(Vector3 position)
        {
            View.transform.position = position;
            View.Show();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            resources.ReleaseView(View);
        }
    }
}
