// Stand-in for the Unity engine's UI data structs that live in UnityEngine itself: RectOffset, UIVertex.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }
    }

    public struct UIVertex
    {
        public Color32 color;
        public Vector2 uv1;
    }
}
