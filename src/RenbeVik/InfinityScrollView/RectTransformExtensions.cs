using UnityEngine;

namespace RenbeVik.InfinityScrollView
{
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform rectTransform)
        {
            return rectTransform.rect.width;
        }

        public static float GetHeight(this RectTransform rectTransform)
        {
            return rectTransform.rect.height;
        }

        /// <summary>
        /// Sets the width through sizeDelta, which is the width for a rect not stretched horizontally.
        /// </summary>
        public static void SetWidth(this RectTransform rectTransform, float width)
        {
            rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
        }
    }
}
