/*
 * Puts the bomb view at a start point, plays its Animation, and returns a sequence that moves it
 * toward the target and then waits WasteTableauView.JokerCardsTotalDuration.
 */
namespace View
{
	using System;
	using DG.Tweening;
	using UnityEngine;

	[ExecuteInEditMode]
	public class BombBoosterView : ViewBase
	{
		[SerializeField]
		private Animation _joker;

		public Sequence AnimateBombTo(Vector3 startPos, Vector3 targetPos, Action onBombExplode)
		{
			transform.position = startPos;
			_joker.Play();
			var seq = DOTween.Sequence();
			transform.DOMoveX(targetPos.x, 0.7f).SetEase(Ease.OutQuad).SetDelay(0.8f);
			seq.Join(transform.DOMoveY(targetPos.y, 0.7f));
			var tmpValue = 0;
			// A tween on a throwaway local int does no visible work; it serves as a timed wait
			// appended after the Y move.
			seq.Append(DOTween.To(() => tmpValue, (newX) => tmpValue = 1, 1, WasteTableauView.JokerCardsTotalDuration));
			return seq;
		}
	}
}
