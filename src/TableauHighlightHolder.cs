/*
 * Shows a glow frame around either a run of cards or an empty tableau slot. Each MakeEffect
 * overload activates the object, computes a target rect in world units and moves this transform
 * there, sizing the Glow rect to match. HideEffect only deactivates the object. ClenupEvents
 * completes Glow's tweens and resets its child's rotation, position and anchors.
 */
using System.Linq;
using DG.Tweening;
using Mediator;
using UnityEngine;
using UnityEngine.UI;
using View;

public class TableauHighlightHolder : ViewBase
{
	[SerializeField]
	private RectTransform Glow;

	Transform _transform;
    
	public override void ClenupEvents()
	{
		base.ClenupEvents();
		Glow.DOKill(true);
		Glow.GetChild(0).rotation = Quaternion.identity;
		Glow.GetChild(0).localPosition = Vector3.zero;
		ResetRect(Glow);
		ResetRect(Glow.GetChild(0).GetComponent<RectTransform>());
	}

	void Start()
	{
		_transform = transform;
	}

	/// <summary>
	/// The cached transform is filled here as well, because MakeEffect can run before Start when
	/// the object begins inactive.
	/// </summary>
	private void DoThings(Rect rect)
	{
		if(_transform == null)
			_transform = transform;

		_transform.position = new Vector3(rect.position.x, rect.position.y, 0);
		_transform.localPosition = new Vector3(_transform.localPosition.x, _transform.localPosition.y, 0);
		Glow.GetComponent<RectTransform>().sizeDelta = rect.size;
	}
    
	private void ResetRect(RectTransform rect)
	{
		rect.pivot = new Vector2(0.5f, 1f);
		rect.anchorMax = new Vector2(0.5f, 1f);
		rect.anchorMin = new Vector2(0.5f, 1f);
	}

	public void HideEffect()
	{
		this.gameObject.SetActive(false);
	}

	public void MakeEffect(CardViewMediator[] cards)
	{
		gameObject.SetActive(true);

		var rect = CalcTargetRect(cards);

		DoThings(rect);
	}

	public void MakeEffect(DeskTableauMediator tableau, Vector2 cardSize)
	{
		gameObject.SetActive(true);

		var rect = CalcTargetRect(tableau.TableauView.EmptyCard, cardSize);
		
		DoThings(rect);
	}

	/// <summary>
	/// Expects at least one card, since an empty array throws when indexed. World corners are
	/// ordered bottom-left, top-left, top-right, bottom-right, so [1].y - [0].y is a card's world
	/// height. scaleRatio turns world units into the view-size units of GetViewSize. For several
	/// cards, the height spans from the first card's bottom to the last card's top, plus 10% of a
	/// card. Example: view height 140 and world height 1.4 give ratio 100; a span of 2.0 gives 200
	/// + 14 = 214. The width is always 1.15 times a card.
	/// </summary>
	private Rect CalcTargetRect(CardViewMediator[] cards)
	{
		cards.ToList().Reverse();
		var point = cards[cards.Length-1].GetVfxPoint();
		var size = cards[0].GetViewSize();

		var p1 = new Vector3[4];
		var p2 = new Vector3[4];

		cards[0].GetRectTransform().GetWorldCorners(p1);
		cards[cards.Length-1].GetRectTransform().GetWorldCorners(p2);

		if (cards.Length > 1)
		{
			var cardHeight = p1[1].y - p1[0].y;
			var scaleRatio = size.y / cardHeight;
			
			var sizeMiddleCard = p2[1].y - p1[0].y;
			sizeMiddleCard *= scaleRatio;
			size.y = sizeMiddleCard + size.y * 0.1f;
			point.y = p2[1].y - (p2[1].y - p2[0].y) * 0.05f;
		}
		else
		{
			size.y *= 1.1f;
		}

		// The final y is the last card's top plus 5% of its world height.
		point.y = p2[1].y + (p2[1].y - p2[0].y) * 0.05f;

		return new Rect(point.x, point.y, size.x * 1.15f, size.y);
	}

	/// <summary>
	/// Uses the empty slot's world position with y raised by 0.55 world units, and scales the card
	/// size by 1.15 in width and 1.1 in height.
	/// </summary>
	private Rect CalcTargetRect(RectTransform rectTransform, Vector2 cardSize)
	{
		var point = rectTransform.position;
		var size = cardSize;

		return new Rect(point.x, point.y + 0.55f, size.x * 1.15f, size.y * 1.1f);
	}
}
