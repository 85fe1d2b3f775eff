/*
 * Drives the look of one pickable box in a mini-game: closed, pulsing while highlighted, shaking
 * before it opens, opened with its prize, or showing an unpicked prize dimmed. Awake hides the
 * selector, the prize label and the opened-box image, and records the selector's starting scale,
 * which the pulse grows from and HideBoxSelectorAnimation restores. SetPrize fills and colours the
 * label but leaves it fully transparent, so Open or ShowHidenPrize must follow to make the prize
 * visible. Tweens run through DOTween, and the delayed callback runs on a UniRx timer.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Assets.Platform.MiniGames.PickTheBox.scripts
{
    public class IceCube : MonoBehaviour
    {
        [SerializeField]
        Image _cubeImage;

        [SerializeField]
        Image _boxSelector;

        [SerializeField]
        Image _openedBox;

        [SerializeField]
        Text _prizeLabel;

        /// <summary>
        /// Selector scale as set in the editor, captured in Awake; stays a zero vector when
        /// _boxSelector is null, and every use sits behind the same null check.
        /// </summary>
        Vector3 _stasrtScale;

        /// <summary>
        /// Kept so HideBoxSelectorAnimation can stop the endless pulse.
        /// </summary>
        Tweener _boxSelectorTween;

        void Awake()
        {
            _cubeImage.color = new Color(1f, 1f, 1f, 1f);

            if (_boxSelector != null)
                _boxSelector.gameObject.SetActive(false);

            _prizeLabel.gameObject.SetActive(false);
            _openedBox.gameObject.SetActive(false);

            if (_boxSelector != null)
                _stasrtScale = _boxSelector.transform.localScale;
        }

        public void SetPrize(decimal prize, 
            bool isMarkAsSelected,
            Color textColor,
            Color textOutline,
            Color markedTextColor,
            Color markedTextOutline)
        {

            // The marked colours overwrite the parameters, so the lines below apply one pair
            // regardless of which was chosen.
            if (isMarkAsSelected)
            {
                textColor = markedTextColor;
                textOutline = markedTextOutline;
            }

            _cubeImage.color = new Color(1f, 1f, 1f, 1f);
            _prizeLabel.color = textColor;
            _prizeLabel.GetComponent<Outline>().effectColor = textOutline;

            _prizeLabel.text = Platform.Common.TextTools.LongToStr(prize, true);
            // Zero-duration fades set alpha to 0 at once, for both text and outline.
            _prizeLabel.DOFade(0f, 0f);
            _prizeLabel.GetComponent<Outline>().DOFade(0f, 0f);
        }

        public void Reset()
        {
            _cubeImage.color = new Color(1f, 1f, 1f, 1f);
            // Returns the label's alpha to full straight away.
            _prizeLabel.DOFade(1f, 0f);

            if (_boxSelector != null)
                _boxSelector.gameObject.SetActive(false);
            
            _prizeLabel.gameObject.SetActive(false);
            _openedBox.gameObject.SetActive(false);
        }

        public void PlayBoxSelectorAnimation()
        {
            if (_boxSelector != null)
            {
                _boxSelector.gameObject.SetActive(true);

                var selectedScale = new Vector3(_stasrtScale.x, _stasrtScale.y, _stasrtScale.z);
                // With a start scale of (1,1,1) the target is (1.07,1.07,1.07); Yoyo with
                // int.MaxValue loops swings between the two every 0.3 s until killed.
                selectedScale.Scale(new Vector3(1.07f, 1.07f, 1.07f));
                _boxSelectorTween = _boxSelector.transform.DOScale(selectedScale, 0.3f)
                                                .SetEase(Ease.Linear)
                                                .SetLoops(int.MaxValue, LoopType.Yoyo);
            }
        }
        
        public void HideBoxSelectorAnimation()
        {
            // Killing without completing can leave the selector mid-pulse, hence the scale reset
            // below.
            _boxSelectorTween.Kill(false);

            if (_boxSelector != null)
            {
                _boxSelector.gameObject.SetActive(false);
                _boxSelector.transform.localScale = _stasrtScale;
            }
        }
        
        public void Fade(float alpha, float time = 0.5f, Action callback = null)
        {
            // The callback runs only when the fade completes.
            _cubeImage.DOFade(alpha, time).OnComplete(() =>
            {
                callback?.Invoke();
            });
        }
        
        public void AnimationBeforeOpening(Action callback, float openAnimTimeout, bool withShake = true)
        {
            if (_boxSelector != null)
                _boxSelector.gameObject.SetActive(false);
            if (withShake)
            {
                // Both shakes last 2 s regardless of openAnimTimeout, so with a timeout of 1.5 the
                // callback fires while the box is still shaking.
                _cubeImage.transform.DOShakeRotation(2f, new Vector3(0f, 0f, 10f), 10, 90, true);
                _cubeImage.transform.DOShakePosition(2f, new Vector3(10f, 10f, 0f), 10, 90, false, true);

                Observable.Timer(TimeSpan.FromSeconds(openAnimTimeout))
                    .Subscribe(_ =>
                    {
                        callback();
                    });
            } else
                callback?.Invoke();
        }

        public void Open()
        {
            if (_boxSelector != null)
                _boxSelector.gameObject.SetActive(false);
            _prizeLabel.gameObject.SetActive(true);
            _openedBox.gameObject.SetActive(true);

            // Hides the closed cube through alpha rather than deactivating it, so Reset or Fade
            // can show it again.
            _cubeImage.color = new Color(1f, 1f, 1f, 0f);
            _prizeLabel.DOFade(1f, 0f);
            _prizeLabel.GetComponent<Outline>().DOFade(1f, 0f);
        }

        public void ShowHidenPrize()
        {
            if (_boxSelector != null)
                _boxSelector.gameObject.SetActive(false);
            _prizeLabel.gameObject.SetActive(true);
            _openedBox.gameObject.SetActive(false);

            // The label is set to 0 and then fades to half over 0.5 s, alongside the cube, so an
            // unpicked prize shows dimmed.
            _prizeLabel.DOFade(0f, 0f);
            _prizeLabel.DOFade(0.5f, 0.5f);
            _cubeImage.DOFade(0.5f, 0.5f);
        }
    }
}
