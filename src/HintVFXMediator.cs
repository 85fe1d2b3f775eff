/*
 * Highlights one or two groups of cards with a hint animation and gives the view back to the
 * resources model when the animation ends. CalcTargetRect turns each group into a Rect from the
 * first card's effect point and view size. The Rect is stretched over the whole group for ordinary
 * tableaus and kept centred for stock and waste piles. The view receives OnDestroy as its
 * completion callback.
 */
using Helper;
using Model;
using UnityEngine;

public class HintVFXMediator : Mediator.RuntimeMediator<HintVFXView>
{
    private ResourcesModel resources;

    public HintVFXMediator(HintVFXView view)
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

    public void MakeEffect(Mediator.CardViewMediator[] cards1, Mediator.CardViewMediator[] cards2)
    {
        View.Show();

        bool centered1, centered2;
        // A null or empty second group takes the single-target animation; cards1 must hold at
        // least one card in either branch.
        if (cards2 == null || cards2.Length == 0)
        {
            View.PlayAnimation(CalcTargetRect(cards1, out centered1), cards1[0].GetRectTransform().rotation, centered1,
                OnDestroy);
        }
        else
        {
            View.PlayAnimation(CalcTargetRect(cards1, out centered1), CalcTargetRect(cards2, out centered2),
                cards1[0].GetRectTransform().rotation, cards2[0].GetRectTransform().rotation, centered1, centered2,
                OnDestroy);
        }
    }

    public void HideEffect()
    {
        View.Hide();
    }

    /// <summary>
    /// The Rect's x and y carry the effect point rather than a corner, and its height is in
    /// view-size units; only the first card's tableau type decides the case for the whole group.
    /// </summary>
    private Rect CalcTargetRect(Mediator.CardViewMediator[] cards, out bool centered)
    {
        var position = cards[0].GetVfxPoint();
        var size = cards[0].GetViewSize();

        var corners0 = new Vector3[4];
        var corners1 = new Vector3[4];

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 1 minus
        // index 0 in y is a card's world height.
        cards[0].GetRectTransform().GetWorldCorners(corners0);
        cards[cards.Length - 1].GetRectTransform().GetWorldCorners(corners1);

        if (cards.Length > 1)
        {
            if (cards[0].Desk.Tableaus[cards[0].TableauOwner].type == TableauType.Stock ||
                cards[0].Desk.Tableaus[cards[0].TableauOwner].type == TableauType.Waste)
            {
                size.y *= 1.1f;
            }
            else
            {
                // Example: first card corners at y 0 and 2 with view height 100 give multiplier
                // 50; a last card top at y 3 spans 3 world units, so 150, and size.y becomes 150 +
                // 10 = 160.
                var openCardHeight = corners0[1].y - corners0[0].y;
                var heightMultiplier = size.y / openCardHeight;
                //Now we know multiplier of card' sizes.

                var closedStackHeight = corners1[1].y - corners0[0].y;
                closedStackHeight *= heightMultiplier;
                //Now we know real height of closed cards in stack.

                size.y = closedStackHeight + size.y * 0.1f;
                //Now we know real height

                position.y = corners1[1].y + (corners1[1].y - corners1[0].y) * 0.05f;
            }
        }
        else
        {
            size.y *= 1.1f;
        }

        if (cards[0].Desk.Tableaus[cards[0].TableauOwner].type == TableauType.Stock ||
            cards[0].Desk.Tableaus[cards[0].TableauOwner].type == TableauType.Waste)
        {
            centered = true;
        }
        else
        {
            centered = false;
            // For non-stock tableaus the point is lifted to the last card's top plus 5% of its
            // height, e.g. top 3 and height 2 gives 3.1.
            position.y = corners1[1].y + (corners1[1].y - corners1[0].y) * 0.05f;
        }

        // Width is always widened by 15%.
        return new Rect(position.x, position.y, size.x * 1.15f, size.y);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        resources.ReleaseView(View);
    }
}
