/*
 * Extension methods that set a text, sprite, color or fill amount only when the target is not
 * null. Because UnityEngine.Object overloads the equality operator, a destroyed component also
 * counts as null here and is left alone.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class UIExtensions
{
    public static void SetTextSafe(this Text @this, string value)
    {
        if (@this != null) {
            @this.text = value;
        }
    }

    public static void SetTextSafe(this TextMeshProUGUI @this, string value)
    {
        if (@this != null)
        {
            @this.text = value;
        }
    }

    public static void SetImageSafe(this Image @this, Sprite value)
    {
        if (@this != null)
        {
            @this.sprite = value;
        }
    }

    /// <summary>
    /// Graphic is the base of Text, Image and TextMeshProUGUI, so this one method covers all of
    /// them.
    /// </summary>
    public static void SetColorSafe(this Graphic @this, Color value)
    {
        if (@this != null)
        {
            @this.color = value;
        }
    }

    public static void SetFillAmountSafe(this Image @this, float value)
    {
        if (@this != null)
        {
            @this.fillAmount = value;
        }
    }
}
