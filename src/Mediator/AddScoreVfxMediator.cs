/*
 * Animates score text from a start to a target position and releases the view when the sequence
 * ends. The resources field is set only by the reflective base BindModel, which matches this
 * private field by its exact type.
 */
using DG.Tweening;
using Model;
using UnityEngine;
using View;

namespace Mediator
{
    class AddScoreVfxMediator : RuntimeMediator<AddScoreVfxView>
    {
        private ResourcesModel resources;
        private Sequence sequence;

        public AddScoreVfxMediator(AddScoreVfxView view)
            : base(view)
        {
        }

        public void MakeEffect(string text, Vector3 startPos, Vector3 taragetPos, ScoreOverlayType type)
        {
            View.Show();

            sequence = View.StartAnimation(text, startPos, taragetPos, type).OnComplete(OnDestroy);
        }

        public void HideEffect()
        {
            sequence.Kill(true);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            resources.ReleaseView(View);
        }
    }
}
