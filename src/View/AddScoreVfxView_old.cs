/*
 * Sets a label's text and colour at a world point and returns a one-second tween raising it 100
 * units in its parent's space.
 */
namespace View
{
	using DG.Tweening;
	using UnityEngine;
	using UnityEngine.UI;

	public class AddScoreVfxView_old : ViewBase
	{
		private Vector3 WorldPosition { get { return transform.position; } set { transform.position = value; } }

		private string Text { set { effectTxt.text = value; } }

		[SerializeField]
		private Text effectTxt;

		public Tweener StartAnimation(string text, Color effectColor, Vector3 startPos)
		{
			Text = text;
			effectTxt.color = effectColor;
		    WorldPosition = startPos;
			// startPos is converted into the parent's space because DOLocalMoveY takes a local Y.
			var convertedPos = transform.parent.InverseTransformPoint(startPos);
			return transform.DOLocalMoveY(convertedPos.y + 100f, 1);
		}
	}
}
