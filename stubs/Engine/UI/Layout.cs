// Stand-in for Unity's UGUI layout groups (UnityEngine.UI): LayoutGroup,
// HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup. Plain holders of
// their settings: nothing is laid out, so the layout passes compute nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public abstract void CalculateLayoutInputVertical();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        // The size pass along one axis; with no layout engine it has nothing to compute.
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputVertical()
        {
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputVertical()
        {
        }
    }
}
