/*
 * Drives one bar of a prize ladder: it shows a prize amount, switches the bar between a lit and a
 * dark look, plays a spark burst, and runs a "next prize" cue that lights one lamp and swaps to
 * the other after one second. SetHighlight and PlayNext both dispose the pending lamp swap held in
 * delayedCall, so the last of the two calls decides the lamps. A caller who wants the cue must
 * call PlayNext after SetHighlight, because SetHighlight clears the next background and stops both
 * lamp animators.
 */
using System;
using Assets.Platform.WebApi.DTO.MiniGames;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Assets.Platform.Common;

namespace Assets.Platform.MiniGames.CatchTheLight.Scripts {

public class PrizeBarView : MonoBehaviour {

    [SerializeField]
    private Text _label;

    [SerializeField]
    private GameObject _winBG;

    [SerializeField]
    private GameObject _light1;

    [SerializeField]
    private GameObject _light2;

    [SerializeField]
    private GameObject _glow;

    [SerializeField]
    private ParticleSystem _sparks;

    [SerializeField]
    private ParticleSystem _hit;

    [SerializeField]
    private Image _nextBG;

    /// <summary>
    /// Prize last passed to SetPrizeValue; PrizeData returns it and is null until then.
    /// </summary>
    private CatchTheLightPrize value;
    private IDisposable delayedCall;

    private Animator _light1Animator;
    /// <summary>
    /// Each lamp animator is looked up on first use and cached. PlayNext switches both on and
    /// SetHighlight switches both off.
    /// </summary>
    private Animator Light1Animator => _light1Animator ?? (_light1Animator = _light1.GetComponent<Animator>());
    
    private Animator _light2Animator;
    private Animator Light2Animator => _light2Animator ?? (_light2Animator = _light2.GetComponent<Animator>());

    public void SetPrizeValue(CatchTheLightPrize value) {
        this.value = value;
        _label.text = TextTools.LongToStr(value.Amount, false);
    }

    public CatchTheLightPrize PrizeData => value;

    /// <summary>
    /// Lit with the spark effect for 0.3 seconds, then dark. The delayed call is tied to this bar's
    /// own object, so cancelling tweens on another object does not stop it.
    /// </summary>
    public void Blink() {
        SetHighlight(true, true);
        LeanTween.delayedCall(gameObject, 0.3f, () => {
            SetHighlight(false, false);
        });

    }

    public void PlayNext() {

        Light1Animator.enabled = true;
        Light2Animator.enabled = true;

        _nextBG.color = Color.white;
        _light1.SetActive(true);
        _light2.SetActive(false);

        if (delayedCall != null) {
            delayedCall.Dispose();
        }

        delayedCall = Observable.Timer(TimeSpan.FromSeconds(1)).First().Subscribe(_ => {
            _light1.SetActive(false);
            _light2.SetActive(true);
        });
    }

    public void SetHighlight(bool isHighlited, bool isAnimated) {


        if (delayedCall != null) {
            delayedCall.Dispose();
        }
        
        _winBG.SetActive(isHighlited);
        _glow.SetActive(isHighlited);
        _light1.SetActive(isHighlited);
        _light2.SetActive(isHighlited);

        _nextBG.color = Color.clear;

        Light1Animator.enabled = false;
        Light2Animator.enabled = false;


        // Dark bars get a fixed pink label and lose the outline, while lit bars get white. Only
        // PlayAnimation turns the outline back on, so a bar that is lit without animation keeps
        // whatever outline state it had before.
        Color color = Color.white;
        if (isHighlited == false) {
            ColorUtility.TryParseHtmlString("#F442D4", out color);
            _label.GetComponent<Outline>().enabled = false;
        }

        _label.color = color;

        if (isAnimated) {
            PlayAnimation();
        }

    }

    private void PlayAnimation() {
        
        _sparks.Play();
        _hit.Play();
        
        Color color = Color.white;
        ColorUtility.TryParseHtmlString("#ffffff", out color);
        _label.GetComponent<Outline>().enabled = true;
        _label.color = color;
    }

}
}
