/*
 * Animates one reel of a slot machine: three images sit at top, center and bottom, and each Spin
 * call moves them one symbol height in the chosen direction with DOTween, in two half-steps. Init
 * must run first; it stores the symbol strip, fills the three images and places them. After each
 * step, the image that left the view is moved to the entering side and gets the next symbol from
 * the strip. _slotImages and _slotData are then rotated so that indices 0, 1 and 2 again mean top,
 * center and bottom. Spin calls itself from tween callbacks until the symbol landing in the center
 * has the requested Position and the lap count is used up.
 */
using System;
using System.Linq;
using Assets.Platform.Common;
using Assets.Platform.ImageCacher;
using DG.Tweening;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;

namespace Assets.Platform.MiniGames.SlotMachine.Scripts
{
    public class SlotItem : MonoBehaviour
    {
        /// <summary>
        /// Vertical gap between the center image and the top or bottom image set by Init; Spin
        /// covers it in two half-steps of 85.
        /// </summary>
        private const int SlotSymbolHeight = 170;

        /// <summary>
        /// Overlay that WinBilnking shows and fades in and out.
        /// </summary>
        [SerializeField][JetBrains.Annotations.NotNull] private Image _highliter;
        
        /// <summary>
        /// Only indices 0 to 2 are used, and after every step the array order is top, center,
        /// bottom.
        /// </summary>
        [NotNull] [SerializeField] private SlotImageWithLayout[] _slotImages;

        [Inject] [NotNull] private WebImageCacher _cacher;

        /// <summary>
        /// Index into _availableImagesData of the symbol the next entering image receives;
        /// CalculateNext moves it one place per step, wrapping at both ends.
        /// </summary>
        private int _nextIndex;

        /// <summary>
        /// The whole symbol strip, treated as circular; the Position of each entry is what Spin
        /// compares with winPosition.
        /// </summary>
        [NotNull] private SlotImageWrapper[] _availableImagesData;
        [NotNull] private ESpinDirection _direction;
        /// <summary>
        /// X offset and X-axis tilt given to the top and bottom images; the center image uses 0,
        /// and positions between slots use half these values.
        /// </summary>
        private float _xShift;

        private float _xRotation;

        /// <summary>
        /// Shader property id of "_blur" on _blurMat; Spin raises the value while the reel moves
        /// and sets it back to 0 on the landing step.
        /// </summary>
        private int _blurId;

        [NotNull] [SerializeField] private Material _blurMat;
        
        [CanBeNull] private AudioSource _audioSource;

        private void Start()
        {
            // Resolve the id once and start with no blur, so Spin's "below 0.01" check sees a
            // resting reel.
            _blurId = Shader.PropertyToID("_blur");
            _blurMat.SetFloat(_blurId,0);
            // PlaySound depends on this component, so it must not be called before Start has run.
            _audioSource = gameObject.GetComponentOrAdd<AudioSource>();
            _audioSource.playOnAwake = false;
        }
        
        public void PlaySound([NotNull] AudioClip clip, float delay = 0, bool loop = false)
        {
            _audioSource.clip = clip;
            _audioSource.loop = loop;
            _audioSource.PlayDelayed(delay);
        }

        /// <summary>
        /// spritesData needs at least three entries, because the loop below reads indices 0 to 2.
        /// </summary>
        public void Init([NotNull] SlotImageWrapper[] spritesData, [NotNull] ESpinDirection direction,
                         int xShift, int xRotation)
        {
            _availableImagesData = spritesData;
            _direction = direction;
            _xShift = xShift;
            _xRotation = xRotation;
            
            // _nextIndex is the next symbol to be loaded. The first three symbols are already
            // shown, so going down it starts at the last one, and going up at index 3. With
            // exactly 3 symbols, going up, index 3 wraps round to 0.
            if (_direction == ESpinDirection.Down) _nextIndex = _availableImagesData.Length - 1;
            else _nextIndex = 3 % _availableImagesData.Length;

            // Places image 0 above the center with a positive tilt, image 1 at the center with no
            // offset or tilt, and image 2 below with the opposite tilt; Spin expects this layout.
            for (int i = 0; i < 3; ++i)
            {
                _slotImages[i].sprite = _availableImagesData[i].Sprite;
                _slotData[i] = _availableImagesData[i];
                if (i == 0)
                {
                    _slotImages[i].transform.localPosition = new Vector3(_xShift, SlotSymbolHeight);
                    _slotImages[i].transform.localEulerAngles = new Vector3(_xRotation, 0f);
                }
                else if (i == 1)
                {
                    _slotImages[i].transform.localPosition = new Vector3(0, 0);
                    _slotImages[i].transform.localEulerAngles = new Vector3(0f, 0f);
                }
                else
                {
                    _slotImages[i].transform.localPosition = new Vector3(_xShift,
                                                                         -SlotSymbolHeight);
                    _slotImages[i].transform.localEulerAngles = new Vector3(-_xRotation, 0f);
                }
            }
        }

        /// <summary>
        /// Kept in the same order as _slotImages, so entry i is the data of the symbol now shown at
        /// slot i.
        /// </summary>
        [NotNull] private SlotImageWrapper[] _slotData = new SlotImageWrapper[3];

        /// <summary>
        /// Moves the reel one symbol and then calls itself again from the final tween callback.
        /// Each time the symbol entering the center has winPosition, laps drops by one, until it
        /// reaches 0 and the reel stops. For example, with laps 1 the reel passes the winning
        /// symbol once, goes round the strip again and stops on it the next time.
        /// onAlmostFinishedcallback fires shortly before the landing ends, and onFinishedcallback
        /// fires after it. If no strip entry has winPosition, the reel keeps stepping.
        /// </summary>
        public void Spin(int laps, int winPosition, Ease ease = Ease.InBack, [CanBeNull] System.Action onAlmostFinishedcallback = null,[CanBeNull] System.Action onFinishedcallback = null)
        {
            // Each half-step lasts overshoot * baseTime. With the default InBack ease, overshoot
            // is 5, so the first half-step takes 0.2 s. Recursive calls pass Linear, so their
            // half-steps take 0.04 s, and the landing half-step takes 10 * 0.04 = 0.4 s.
            var baseTime = 0.04f;
            int half = 85;
            // The same value is used as the duration multiplier and as the ease's overshoot
            // amount. The callbacks below reassign it, and because the lambdas capture it, the
            // second half-step uses the new value.
            var overshoot = ease != Ease.Linear? 5 : 1;

            var slotBlur = _blurMat.GetFloat(_blurId);
            // Switch blur on only when the reel is resting, so repeated recursive calls keep the
            // current value.
            if (slotBlur < 0.01f)
            {
                _blurMat.SetFloat(_blurId,0.02f);
            }
            
            // The first half-step moves every image down by 85: top to 85, center to -85 and
            // bottom to -255, out of view. Only the bottom image's tween carries the continuation,
            // so the three tweens are assumed to finish together.
            if (_direction == ESpinDirection.Down)
            {
                _slotImages[0].transform.DOLocalRotate(new Vector3(_xRotation/2f, 0f),
                                                    overshoot*baseTime)
                           .SetEase(ease, overshoot);
                
                _slotImages[0].transform.DOLocalMove(new Vector3(_xShift/2f, half),
                                                  overshoot*baseTime)
                           .SetEase(ease, overshoot);
                
                _slotImages[1].transform.DOLocalRotate(new Vector3(-_xRotation/2f, 0f),
                                                    overshoot*baseTime)
                              .SetEase(ease, overshoot);
                
                _slotImages[1].transform.DOLocalMove(new Vector3(_xShift/2f, -half),
                                                  overshoot*baseTime)
                           .SetEase(ease, overshoot);
                
                _slotImages[2].transform.DOLocalRotate(new Vector3(-this._xRotation, 0f),
                                                    overshoot*baseTime)
                              .SetEase(ease, overshoot);
                
                _slotImages[2].transform.DOLocalMove(new Vector3(_xShift/2f, -3*half),
                                                  overshoot*baseTime)
                              .SetEase(ease, overshoot).OnComplete(() =>
                {
                    // The image that left at the bottom jumps to 255 above and receives the next
                    // strip symbol. Its data slot is updated together with the sprite, so
                    // GetSlotImageData stays in sync.
                    _slotImages[2].transform.localPosition = new Vector3(_xShift/2f, 3*half);
                    _slotImages[2].transform.localEulerAngles = new Vector3(_xRotation/2f, 0f);
                    _slotImages[2].sprite = _availableImagesData[_nextIndex].Sprite;
                    _slotData[2] = _availableImagesData[_nextIndex];
                    // CurrPosition reads _nextIndex, so it must advance before the landing check
                    // below.
                    CalculateNext();

                    // The landing step is the one where the symbol now entering the center has
                    // winPosition and no laps remain; it gets the slow OutBack ease with overshoot
                    // 10, and the blur is cleared.
                    if (CurrPosition == winPosition && laps == 0)
                    {
                        overshoot = 10;
                        ease = Ease.OutBack;
                        _blurMat.SetFloat(_blurId,0);
                    }
                    else
                    {
                        overshoot = 1;
                        ease = Ease.Linear;
                    }
                    
                    // The second half-step finishes the move: the old top symbol goes to the
                    // center, the old center goes to the bottom (-170), and the new symbol goes to
                    // the top (170).
                    _slotImages[0].transform.DOLocalRotate(new Vector3(0f, 0f),
                                                           overshoot * baseTime)
                                  .SetEase(ease, overshoot);

                    _slotImages[0].transform.DOLocalMove(new Vector3(0, 0),
                                                         overshoot * baseTime)
                                  .SetEase(ease, overshoot);

                    _slotImages[1].transform.DOLocalRotate(new Vector3(-this._xRotation, 0f),
                                                           overshoot * baseTime)
                                  .SetEase(ease, overshoot);

                    _slotImages[1].transform.DOLocalMove(new Vector3(this._xShift, -2 * half),
                                                         overshoot * baseTime)
                                  .SetEase(ease, overshoot);

                    _slotImages[2].transform.DOLocalRotate(new Vector3(this._xRotation, 0f),
                                                           overshoot * baseTime)
                                  .SetEase(ease, overshoot);

                    // Fires onAlmostFinishedcallback 0.2 of the way into the 0.4 s landing, that
                    // is after 0.08 s.
                    if (winPosition == CurrPosition && laps == 0)
                    {
                        Observable
                           .Timer(System.TimeSpan.FromSeconds(overshoot * baseTime * 0.2f))
                           .Subscribe(_ =>
                            {
                                onAlmostFinishedcallback?.Invoke();
                            });
                    }
                    
                    _slotImages[2].transform.DOLocalMove(new Vector3(_xShift, 2 * half), overshoot * baseTime)
                                  .SetEase(ease, overshoot).OnComplete(()=>
                                   {
                                       {
                                           // Moves the last entry to the front, so the array
                                           // becomes [old bottom, old top, old center], which
                                           // matches the new top, center, bottom positions.
                                           var tempList = _slotImages.ToList();
                                           var last = tempList.Last();
                                           tempList.RemoveAt(tempList.Count - 1);
                                           tempList.Insert(0, last);
                                           _slotImages = tempList.ToArray();

                                           var tempDataList = _slotData.ToList();
                                           var lastData = tempDataList.Last();
                                           tempDataList.RemoveAt(tempDataList.Count - 1);
                                           tempDataList.Insert(0, lastData);
                                           _slotData = tempDataList.ToArray();
                                       }

                                       {
                                           // CurrPosition is unchanged since the check above,
                                           // because _nextIndex has not moved in between.
                                           if (winPosition == CurrPosition)
                                           {
                                               if (laps == 0)
                                               {
                                                   onFinishedcallback?.Invoke();
                                               }
                                               else
                                               {
                                                   // The winning symbol passed the center with laps
                                                   // left, so another lap starts with one fewer
                                                   // remaining.
                                                   Spin(laps - 1, winPosition, Ease.Linear, onAlmostFinishedcallback, onFinishedcallback);
                                               }
                                           }
                                           else
                                           {
                                               Spin(laps, winPosition, Ease.Linear, onAlmostFinishedcallback, onFinishedcallback);
                                           }
                                       }
                                   });
                });
            }
            else
            {
                // Upward mirror of the first half-step: every image moves up by 85, and the top
                // image leaves to 255.
                _slotImages[0].transform.DOLocalRotate(new Vector3(_xRotation/2f, 0f),
                                                    overshoot*baseTime)
                              .SetEase(ease, overshoot);
                
                _slotImages[0].transform.DOLocalMove(new Vector3(_xShift/2f, 3 * half),
                                                  overshoot*baseTime)
                              .SetEase(ease, overshoot);
                
                _slotImages[1].transform.DOLocalRotate(new Vector3(_xRotation/2f, 0f),
                                                    overshoot*baseTime)
                              .SetEase(ease, overshoot);
                
                _slotImages[1].transform.DOLocalMove(new Vector3(_xShift/2f, half), overshoot*baseTime)
                              .SetEase(ease, overshoot);
                
                _slotImages[2].transform.DOLocalRotate(new Vector3(-this._xRotation, 0f),
                                                    overshoot*baseTime)
                              .SetEase(ease, overshoot);
                
                _slotImages[2].transform.DOLocalMove(new Vector3(_xShift/2f,-half), overshoot*baseTime)
                              .SetEase(ease, overshoot).OnComplete(() =>
                {
                    // The image that left at the top jumps to -255 below and receives the next
                    // strip symbol.
                    _slotImages[0].transform.localPosition = new Vector3(_xShift/2f, -3*half);
                    _slotImages[0].sprite = _availableImagesData[_nextIndex].Sprite;
                    _slotData[0] = _availableImagesData[_nextIndex];
                    _slotImages[0].transform.localEulerAngles = new Vector3(-_xRotation/2f, 0f);
                    CalculateNext();

                    if (CurrPosition == winPosition && laps == 0)
                    {
                        overshoot = 10;
                        ease = Ease.OutBack;
                        _blurMat.SetFloat(_blurId,0);
                    }
                    else
                    {
                        overshoot = 1;
                        ease = Ease.Linear;
                    }
                    
                    _slotImages[0].transform.DOLocalRotate(new Vector3(-this._xRotation, 0f),
                                                        overshoot*baseTime)
                                  .SetEase(ease, overshoot);
                    
                    // The new symbol settles at the bottom, the old center goes to the top, and
                    // the old bottom becomes the center.
                    _slotImages[0].transform.DOLocalMove(new Vector3(_xShift/2f, -2*half),
                                                      overshoot*baseTime)
                                  .SetEase(ease, overshoot);
                    
                    _slotImages[1].transform.DOLocalRotate(new Vector3(_xRotation, 0f),
                                                        overshoot*baseTime)
                                  .SetEase(ease, overshoot);
                    
                    _slotImages[1].transform.DOLocalMove(new Vector3(_xShift/2f, 2*half),
                                                      overshoot*baseTime)
                                  .SetEase(ease, overshoot);
                    
                    _slotImages[2].transform.DOLocalRotate(new Vector3(0f, 0f),
                                                        overshoot*baseTime)
                                  .SetEase(ease, overshoot);

                    if (winPosition == CurrPosition && laps == 0)
                    {
                        // Here the callback fires at 0.9 of the 0.4 s landing, after 0.36 s.
                        Observable
                           .Timer(System.TimeSpan.FromSeconds(overshoot * baseTime * 0.9f))
                           .Subscribe(_ =>
                            {
                                onAlmostFinishedcallback?.Invoke();
                            });
                    }
                    
                    _slotImages[2].transform.DOLocalMove(new Vector3(0f, 0f),
                                                      overshoot*baseTime)
                                  .SetEase(ease, overshoot).OnComplete(()=>
                                   {
                                       {
                                           // Moves the first entry to the end, giving [old center,
                                           // old bottom, old top] = top, center, bottom.
                                           var tempList = _slotImages.ToList();
                                           var first = tempList.First();
                                           tempList.RemoveAt(0);
                                           tempList.Add(first);
                                           _slotImages = tempList.ToArray();
                                       }

                                       {
                                           var tempDataList = _slotData.ToList();
                                           var firstData = tempDataList.First();
                                           tempDataList.RemoveAt(0);
                                           tempDataList.Add(firstData);
                                           _slotData = tempDataList.ToArray();
                                       }

                                       if (winPosition == CurrPosition)
                                       {
                                           if (laps == 0)
                                           {
                                               onFinishedcallback?.Invoke();
                                           }
                                           else
                                           {
                                               Spin(laps - 1, winPosition, Ease.Linear, onAlmostFinishedcallback, onFinishedcallback);
                                           }
                                       }
                                       else
                                       {
                                           Spin(laps, winPosition, Ease.Linear, onAlmostFinishedcallback, onFinishedcallback);
                                       }
                                   });
                });
            }
        }

        /// <summary>
        /// Steps _nextIndex through the strip in the spin direction, wrapping to the other end. For
        /// example, in the Down direction with 5 symbols it goes 4, 3, 2, 1, 0, 4.
        /// </summary>
        private void CalculateNext()
        {
            if (_direction == ESpinDirection.Down)
            {
                if (--_nextIndex < 0) _nextIndex = _availableImagesData.Length - 1;
            }
            else if (_direction == ESpinDirection.Up)
            {
                if (++_nextIndex >= _availableImagesData.Length) _nextIndex = 0;
            }
        }

        /// <summary>
        /// Position of the symbol that enters the center on the current step, found as two places
        /// behind _nextIndex. Down with 5 symbols: Init sets _nextIndex to 4, the first step loads
        /// symbol 4 at the top and lowers _nextIndex to 3, and 3 + 2 = 5 wraps to 0, the old top
        /// symbol that is now moving to the center. Up: _nextIndex goes from 3 to 4, and 4 - 2 = 2,
        /// the old bottom symbol.
        /// </summary>
        private int CurrPosition
        {
            get
            {
                int index = 0;
                if (_direction == ESpinDirection.Down)
                {
                    index = _nextIndex + 2;
                    // A single wrap is enough because index is at most Length + 1.
                    if (index >= _availableImagesData.Length)
                    {
                        index -= _availableImagesData.Length;
                    }
                }
                else
                {
                    index = _nextIndex - 2;
                    if (index < 0)
                    {
                        index += _availableImagesData.Length;
                    }
                }

                return _availableImagesData[index].Position;
            }
        }

        /// <summary>
        /// Shows the overlay from fully transparent, then runs a 0.6 s fade in and out three times
        /// with yoyo looping, about 1.8 s in total, ending transparent while the overlay stays
        /// active.
        /// </summary>
        public void WinBilnking()
        {
            _highliter.gameObject.SetActive(true);
            _highliter.color = new Color(1, 1, 1, 0);
            var sequence = DOTween.Sequence();
            sequence.Append(_highliter.DOFade(1, 0.3f))
               .Append(_highliter.DOFade(0, 0.3f))
               .Play().
                SetLoops(3, LoopType.Yoyo);
        }

        /// <summary>
        /// ind 0, 1 or 2 means top, center or bottom, as the slots are arranged after the last
        /// completed step.
        /// </summary>
        [NotNull]
        public SlotImageWrapper GetSlotImageData(int ind)
        {
            return _slotData[ind];
        }
    }
}
