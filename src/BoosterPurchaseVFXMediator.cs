/*
 * Plays a booster-purchase effect for a position and cost, then hands the view back to the bound
 * ResourcesModel once the DOTween sequence ends.
 */
using DG.Tweening;
using Model;
using UnityEngine;

public class BoosterPurchaseVFXMediator : Mediator.RuntimeMediator<BoosterPurchaseVFXView>
{
    private ResourcesModel resources;
    private Sequence sequence;

    public BoosterPurchaseVFXMediator(BoosterPurchaseVFXView view)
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

    public void MakeEffect(Vector3 pos, int cost)
    {
        View.Show();

        sequence = View.StartAnimation(pos, cost).OnComplete(OnDestroy);
    }

    public void HideEffect()
    {
        // Killing with complete set to true finishes the sequence first, so OnComplete still runs
        // OnDestroy and the view is still released.
        sequence.Kill(true);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        resources.ReleaseView(View);
    }
}
