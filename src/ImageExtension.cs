/*
 * Replaces only an Image's alpha, keeping its red, green and blue channels.
 */
using UnityEngine.UI;

public static class ImageExtension
{
    public static void SetAlpha(this Image img, float alpha)
    {
        var color = img.color;
        img.color = new UnityEngine.Color(color.r, color.g, color.b, alpha);
    }
}
