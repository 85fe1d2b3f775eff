/*
 * A vertical layout group that fans its children out on each layout-input pass. Each child's z
 * angle rises linearly with its index from minMaxRotation.x toward minMaxRotation.y, and the child
 * is also moved around rotationPivot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace View
{
	public class RotatedVerticalLayoutGroup : VerticalLayoutGroup
	{
		[SerializeField]
		private Vector2 minMaxRotation = new Vector2(0, 10);

		[SerializeField]
		private Vector3 rotationPivot = new Vector2(0, 0);

		public override void CalculateLayoutInputHorizontal()
		{
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis(0, true);
			UpdateRotation();
		}

		public override void CalculateLayoutInputVertical()
		{
			CalcAlongAxis(1, true);
			UpdateRotation();
		}

		private void UpdateRotation()
		{
			var childCount = transform.childCount;

			for (int i = 0; i < childCount; ++i)
			{
				// Dividing by childCount means the last child gets (n-1)/n of the range and never
				// reaches y. With 4 children and a range of 0..10, the angles are 0, 2.5, 5 and
				// 7.5.
				var normalizedIndex = i * 1f / childCount;
				var child = transform.GetChild(i);
				var rotation = Mathf.Lerp(minMaxRotation.x, minMaxRotation.y, normalizedIndex);

				var lr = child.localRotation.eulerAngles;
				lr.z = rotation;

				// Also swings the child's position along an arc around the pivot, offset from the
				// group's origin, by the same angle.
				child.RotateAround(transform.TransformPoint(rotationPivot), Vector3.forward, rotation);
				// Replaces the orientation RotateAround left behind, keeping the child's x and y
				// Euler angles and setting z to exactly the computed angle.
				child.localRotation = Quaternion.Euler(lr);
			}
		}
	}
}
