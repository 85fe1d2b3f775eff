/*
 * Places one or two glow frames over card areas to show a hint and calls back on mouse clicks.
 * DoThings positions each frame, sizes and rotates its glow child, and can switch the frame to
 * centered anchoring. Each click subscription is handed to DisposeAtDisable. ClenupEvents puts the
 * transforms, anchors and glow alpha back to a fixed starting layout, so the next hint does not
 * inherit the rotation or centering of the last one.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class HintVFXView : View.ViewBase
{
    [SerializeField]
    private RectTransform _borderGlowTransform1;

    [SerializeField]
    private RectTransform _borderGlowTransform2;

    [SerializeField]
    private Image _glowImage1;

    [SerializeField]
    private Image _glowImage2;

    /// <summary>
    /// Needed because DoThings uses RotateAround, which adds to the current rotation, and may
    /// switch anchors to the center. Without this reset, angles would pile up across hints and a
    /// non-centered hint would keep centered anchors.
    /// </summary>
    public override void ClenupEvents()
    {
        base.ClenupEvents();
        _glowImage1.transform.rotation = Quaternion.identity;
        _glowImage1.transform.localPosition = Vector3.zero;
        _glowImage2.transform.rotation = Quaternion.identity;
        _glowImage2.transform.localPosition = Vector3.zero;
        ResetRect(_borderGlowTransform1);
        ResetRect(_glowImage1.GetComponent<RectTransform>());
        ResetRect(_borderGlowTransform2);
        ResetRect(_glowImage2.GetComponent<RectTransform>());
        _glowImage1.color = new Color(_glowImage1.color.r, _glowImage1.color.g, _glowImage1.color.b, 0);
        _glowImage2.color = new Color(_glowImage2.color.r, _glowImage2.color.g, _glowImage2.color.b, 0);
    }

    /// <summary>
    /// Shows both frames and places each over its own rect with its own rotation and anchoring. The
    /// subscription calls OnComplete on every left-button press, not only the first, for as long as
    /// it lives, so OnComplete can run more than once.
    /// </summary>
    public void PlayAnimation(Rect cardsRect1, Rect cardsRect2, Quaternion rotation1, Quaternion rotation2,
        bool centered1, bool centered2, Action OnComplete)
    {
        _borderGlowTransform1.gameObject.SetActive(true);
        _borderGlowTransform2.gameObject.SetActive(true);
        DoThings(_borderGlowTransform1, cardsRect1, rotation1, centered1);
        DoThings(_borderGlowTransform2, cardsRect2, rotation2, centered2);

        DisposeAtDisable(Observable.EveryUpdate().Where(l => Input.GetMouseButtonDown(0)).Subscribe((l) =>
        {
            if (OnComplete != null)
                OnComplete.Invoke();
        }));
    }

    public void PlayAnimation(Rect cardsRect, Quaternion rotation, bool centered, Action OnComplete)
    {
        _borderGlowTransform1.gameObject.SetActive(true);
        // The second frame is hidden explicitly so one left visible by an earlier two-area hint
        // does not remain on screen.
        _borderGlowTransform2.gameObject.SetActive(false);
        DoThings(_borderGlowTransform1, cardsRect, rotation, centered);

        DisposeAtDisable(Observable.EveryUpdate().Where(l => Input.GetMouseButtonDown(0)).Subscribe((l) =>
        {
            if (OnComplete != null)
                OnComplete.Invoke();
        }));
    }

    /// <summary>
    /// The glow is taken to be the frame's first child. Its rotation uses only the z Euler angle
    /// and is added to whatever rotation it already has. The size goes only to the glow child,
    /// while the position goes to the frame.
    /// </summary>
    private void DoThings(Transform trans, Rect rect, Quaternion rotation, bool centered)
    {
        var glow = trans.GetChild(0);

        if (centered)
        {
            CenterRect(trans.GetComponent<RectTransform>());
            CenterRect(glow.GetComponent<RectTransform>());
        }

        glow.RotateAround(glow.position, Vector3.forward, rotation.eulerAngles.z);
        // rect.position is read as a world-space point; only x and y are used.
        trans.position = new Vector3(rect.position.x, rect.position.y, 0);
        // Setting world z to 0 does not give local z 0 when a parent is offset in depth, so local
        // z is cleared again here.
        trans.localPosition = new Vector3(trans.localPosition.x, trans.localPosition.y, 0);
        glow.GetComponent<RectTransform>().sizeDelta = rect.size;
    }

    private void CenterRect(RectTransform rect)
    {
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.anchorMin = new Vector2(0.5f, 0.5f);
    }

    /// <summary>
    /// Top-center pivot and anchors, the layout DoThings keeps when centered is false.
    /// </summary>
    private void ResetRect(RectTransform rect)
    {
        rect.pivot = new Vector2(0.5f, 1f);
        rect.anchorMax = new Vector2(0.5f, 1f);
        rect.anchorMin = new Vector2(0.5f, 1f);
    }
}
