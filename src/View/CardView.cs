/*
 * Drives one card's visuals with DOTween. It flips the card's face by turning the back image, and
 * moves, rotates and resizes the card within a tableau. It also plays joker and surprise-card
 * reveal sequences, which fly a prize to a booster button or emit coin particles. Move tweens
 * publish their running state through IsMoveAnimating and switch off the card's raycast target
 * while they run, then restore the value last set through IgnoreRaycast when they finish. Show
 * must run first, since it caches the Image those raycast toggles use. The flip and reveal code
 * share _newSprite, IsFrontSide, IsSurpriseCard and BonusType, which callers set before calling
 * SetCardSprite or SetSurpriseCardSprite.
 */
namespace View
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using DG.Tweening;
    using UniRx;

    public class CardView : TriggeredViewBase
    {
        /// <summary>
        /// Duration in seconds shared by the size, rotation, move, glow-fade and final shrink
        /// tweens.
        /// </summary>
        private const float TranslationDeltaTime = 0.3f;

        /// <summary>
        /// Raised by the surprise reveal for coin or booster prizes, at the end of the whole
        /// sequence, after the card has shrunk away.
        /// </summary>
        public Action PrizeUpdated;

        [HideInInspector]
        public int BonusAmount;

        [HideInInspector]
        public Model.SurprizeCardTypes BonusType;

        [SerializeField]
        private Image _backImg;

        [SerializeField]
        private Image _prizeCoinsImg;

        [SerializeField]
        private Image _prizeBoosterImg;

        [SerializeField]
        private Image _prizeGlowImg;

        [SerializeField]
        private Image _jokerGlow;

        [SerializeField]
        private Text _prizeText;

        [SerializeField]
        private CanvasGroup _prizeCanvasGroup;

        [SerializeField]
        private MetallicParticleController _coinsParticles;

        [HideInInspector]
        public bool IsSurpriseCard = false;

        private Image _imageRaycastTarget;
        private Sprite _newSprite;

        private Tweener _moveTween;

        /// <summary>
        /// Raycast state the game asked for. Finishing move and rotate tweens reapply this value
        /// instead of simply re-enabling raycasts.
        /// </summary>
        private bool _ignoreByGame = false;

        private Tweener _sizeTween;
        private Tweener _rotationTween;

        /// <summary>
        /// Shake sequence from PlayCantAutoDragAnimation, kept so that a new shake or a reparent
        /// can stop the previous one.
        /// </summary>
        private Sequence _currentSequence;

        /// <summary>
        /// While true, the shake's punch setter and its completion write the card's local position.
        /// SetParentTableau clears it so a running shake stops moving a card that has changed
        /// parent.
        /// </summary>
        private bool _needUpdateCardLocalPos;
        private Canvas _canvas;

        /// <summary>
        /// Mirrors IsFrontSide for subscribers. It is updated at the midpoint of a flip, and only
        /// for non-surprise cards.
        /// </summary>
        public ReactiveProperty<bool> FrontSide = new ReactiveProperty<bool>();

        public bool IsFrontSide { get; set; }
        public float SizeRatio { get; set; }

        public IReadOnlyReactiveProperty<bool> IsMoveAnimating { get { return _isMoveAnimating; } }

        private ReactiveProperty<bool> _isMoveAnimating = new ReactiveProperty<bool>(false);

        /// <summary>
        /// Target of the pending move tween on x and y, with z forced to 0. It is null when no move
        /// is pending.
        /// </summary>
        private Nullable<Vector3> _destinationMovePosition = null;

        public void Translate(Vector2 directionvector2)
        {
            transform.Translate(directionvector2);
        }

        public RectTransform GetRectTransform()
        {
            return transform as RectTransform;
        }

        /// <summary>
        /// Hides the prize images and resets them to fully opaque, because a surprise reveal fades
        /// them out. It also caches the actionTarget Image so IgnoreRaycast and moves can toggle
        /// its raycast flag.
        /// </summary>
        public override void Show(Action<GameObject, Action> transition = null)
        {
            base.Show();
            _prizeCoinsImg.gameObject.SetActive(false);
            _prizeCanvasGroup.alpha = 1f;
            _prizeBoosterImg.gameObject.SetActive(false);
            _prizeBoosterImg.color = new Color(_prizeBoosterImg.color.r, _prizeBoosterImg.color.g, _prizeBoosterImg.color.b, 1);
            _imageRaycastTarget = actionTarget.GetComponent<Image>();
            var eventListener = actionTarget.GetComponent<EventListener>();
        }

        /// <summary>
        /// Takes effect at once only after Show has cached the Image. The value is also remembered
        /// so that finishing move or rotate tweens reapply it.
        /// </summary>
        public void IgnoreRaycast(bool ignore)
        {
            _ignoreByGame = ignore;
            if (_imageRaycastTarget != null)
            {
                _imageRaycastTarget.raycastTarget = !ignore;
            }
        }

        /// <summary>
        /// Jumps any running shake to its end without callbacks. It then writes the old world
        /// position back after SetParent, so the card does not jump even when worldPositionStays is
        /// false.
        /// </summary>
        public void SetParentTableau(Transform parent, bool worldPositionStays)
        {
            KillCurrentSequence(false);
            _needUpdateCardLocalPos = false;

            Vector3 lastPos = transform.position;
            transform.SetParent(parent, worldPositionStays);
            transform.position = lastPos;
        }

        /// <summary>
        /// Size is committed only when the tween completes, so the early return compares against
        /// the last finished size; a repeat call with the same target while a tween runs restarts
        /// it. Killing the running tween keeps two tweens from fighting over sizeDelta.
        /// </summary>
        public void SetSize(Vector2 size)
        {
            if (size.Equals(Size))
            {
                return;
            }

            if (_sizeTween != null)
            {
                _sizeTween.Kill();
            }

            _sizeTween = ((RectTransform)transform).DOSizeDelta(size, TranslationDeltaTime, false).SetEase(Ease.InOutCirc).OnComplete(() =>
            {
                Size = size;
                _sizeTween = null;
            });
        }


        /// <summary>
        /// Kills earlier fades and spins on both the image and its transform, so repeated calls
        /// never stack tweens. Showing fades in over 0.3 s and spins one full turn in 5 s. Hiding
        /// fades out over 0.1 s and deactivates the object at the end.
        /// </summary>
        private void JokerGlow(bool isVisible)
        {
            DOTween.Kill(_jokerGlow);
            DOTween.Kill(_jokerGlow.transform);
            if (isVisible)
            {
                _jokerGlow.gameObject.SetActive(true);
                _jokerGlow.color = new Color(1, 1, 1, 0f);
                _jokerGlow.DOFade(1f, TranslationDeltaTime);
                _jokerGlow.transform.DORotate(new Vector3(0f, 0f, 360), 5, RotateMode.WorldAxisAdd).SetEase(Ease.Linear);
            }
            else
            {
                _jokerGlow.DOFade(0f, 0.1f).OnComplete(() => { _jokerGlow.gameObject.SetActive(false); });
            }
        }

        /// <summary>
        /// The pulse loops forever, so SetTarget ties the sequence to the image; the
        /// DOTween.Kill(_prizeGlowImg) at the start of the next call is what stops it. Each cycle
        /// fades to 0 over 0.3 s and back to 1 over 0.3 s, playing back and forth.
        /// </summary>
        private void PrizeGlow(bool isVisible)
        {
            DOTween.Kill(_prizeGlowImg);
            if (isVisible)
            {
                _prizeGlowImg.gameObject.SetActive(true);
                _prizeGlowImg.color = new Color(1, 1, 1, 0f);
                var anim = DOTween.Sequence().Append(_prizeGlowImg.DOFade(0f, TranslationDeltaTime)).Append(_prizeGlowImg.DOFade(1f, TranslationDeltaTime)).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo).SetTarget(_prizeGlowImg);
            }
            else
            {
                _prizeGlowImg.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Coin prizes use the coins image. Every other bonus type, None included, uses the booster
        /// image.
        /// </summary>
        private void SetPrizeImage(Sprite sprite)
        {
            if (BonusType == Model.SurprizeCardTypes.Coins)
            {
                _prizeCoinsImg.sprite = sprite;
            }
            else
            {
                _prizeBoosterImg.sprite = sprite;
            }
        }

        /// <summary>
        /// Surprise cards get the full reveal, with onComplete called after the glow is hidden.
        /// Other cards spend 0.5 s flying to positionWorld while doubling in scale and tilting by a
        /// random whole number of degrees from -10 to 9. The glow shows when the tilt ends, and
        /// after 1 s the card shrinks back to scale 1 over 0.3 s.
        /// </summary>
        public void JokerAnimation(Vector3 positionWorld, Action onComplete, Action onHalfRotate = null)
        {
            if (IsSurpriseCard)
            {
                SurpriseCardAnimation(positionWorld, () => { if (onHalfRotate != null) onHalfRotate(); }, () => { JokerGlow(false); if (onComplete != null) onComplete(); });
            }
            else
            {
                Sequence anim = DOTween.Sequence();
                var moveAnim = transform.DOMove(positionWorld, 0.5f, false);
                var scaleAnim = transform.DOScale(2f, 0.5f);
                Vector3 rot = transform.rotation.eulerAngles;
                rot.z += UnityEngine.Random.Range(-10, 10);
                var rotateAnim = transform.DORotate(rot, 0.5f, RotateMode.WorldAxisAdd).OnComplete(() => { JokerGlow(true); });
                var scaleAnim2 = transform.DOScale(1f, 0.3f).SetDelay(1f);
                anim.Join(moveAnim);
                anim.Join(scaleAnim);
                anim.Join(rotateAnim);
                anim.Append(scaleAnim2);
                // onComplete fires when the shrink starts, so the caller proceeds 0.3 s before the
                // card is back to its normal size.
                scaleAnim2.OnStart(() => { JokerGlow(false); if (onComplete != null) onComplete(); });
            }
        }
        /// <summary>
        /// Opening flight: the card is reparented under the object named GUIRoot, keeping its world
        /// position, and doubles in scale over 0.5 s while tilting. When the tilt ends, both glows
        /// appear and onHalfRotate runs.
        /// </summary>
        private void SurpriseCardAnimation(Vector3 positionWorld, Action onHalfRotate, Action onComplete)
        {
            // The passed position is replaced by the world point at the viewport center, and its z
            // is then fixed to 90.
            positionWorld = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f));
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
            positionWorld = new Vector3(positionWorld.x, positionWorld.y, 90);
            transform.SetParent(GameObject.Find("GUIRoot").transform, true);
            Sequence anim = DOTween.Sequence();
            Tweener moveAnim = transform.DOMove(positionWorld, 0.5f, false);
            Tweener scaleAnim = transform.DOScale(2f, 0.5f);

            Vector3 rot = transform.rotation.eulerAngles;
            rot.z += UnityEngine.Random.Range(-10, 10);
            Tweener rotateAnim = transform.DORotate(rot, 0.5f, RotateMode.WorldAxisAdd).OnComplete(() =>
            {
                JokerGlow(true);
                PrizeGlow(true);
                _prizeGlowImg.gameObject.SetActive(true);
                if (onHalfRotate != null)
                {
                    onHalfRotate();
                }
            });

            anim.Join(moveAnim);
            anim.Join(scaleAnim);
            anim.Join(rotateAnim);

            // Stages run in order: the 0.5 s flight, then the prize stage (coin particles or
            // booster flight), then the prize fade, and last a 0.3 s shrink to zero. The None type
            // skips the prize stage.
            float prizeAnimLenght = 2f;
            Vector3 startPos = Vector3.zero;
            Vector3 destSnowPos = Vector3.zero;
            switch (BonusType)
            {
                case Model.SurprizeCardTypes.Coins:
                    // An empty object whose tween moves it to its own position, so it serves only
                    // as a 2 s timer after a 0.5 s delay. Its OnStart emits coin particles for 1.8
                    // s (0.9 of the length), drawn toward the object named PlayerNameText.
                    var go = new GameObject("lol");
                    _coinsParticles.particleMagnet = GameObject.Find("PlayerNameText").GetComponent<RectTransform>();
                    _coinsParticles.EaseOutCubic = true;
                    // This OnComplete attaches to the whole sequence, not the timer tween. The
                    // timer object is therefore destroyed, and PrizeUpdated raised, only after the
                    // final shrink.
                    anim.Append(go.transform.DOLocalMove(go.transform.localPosition, prizeAnimLenght, false).SetDelay(0.5f).OnStart(() => { _coinsParticles.EmitParticles(prizeAnimLenght * 0.9f); })).OnComplete(() =>
                    {
                        if (go != null)
                        {
                            Destroy(go);
                        }
                        if (PrizeUpdated != null)
                            PrizeUpdated();
                    });
                    break;
                case Model.SurprizeCardTypes.Bomb:
                    // Booster prizes fly to the world position of the matching use-booster button,
                    // found by name.
                    destSnowPos = GameObject.Find("UseBombBoosterBtn").transform.position;
                    break;
                case Model.SurprizeCardTypes.Magnet:
                    destSnowPos = GameObject.Find("UseMagnetBoosterBtn").transform.position;
                    break;
                case Model.SurprizeCardTypes.Hint:
                    destSnowPos = GameObject.Find("UseHintBoosterBtn").transform.position;
                    break;
                case Model.SurprizeCardTypes.Undo:
                    destSnowPos = GameObject.Find("UseUndoBoosterBtn").transform.position;
                    break;
                default:
                    break;
            }

            // Booster flight: after 0.5 s the prize image grows by 1.2 over 0.15 s. Then, for 1.5
            // s, it moves to the button while spinning and shrinking to zero, fading during the
            // last 0.6 s. As with coins, the sequence-level OnComplete raises PrizeUpdated at the
            // very end.
            if (BonusType != Model.SurprizeCardTypes.Coins && BonusType != Model.SurprizeCardTypes.None)
            {
                float flyTime = 1.5f;
                // Remembered so the shrink completion can put the image back for the next reveal.
                startPos = _prizeBoosterImg.transform.localPosition;
                anim
                    .Append(_prizeBoosterImg.transform.DOScale(_prizeBoosterImg.transform.localScale * 1.2f, flyTime * 0.1f).SetDelay(0.5f))
                    .Append(_prizeBoosterImg.transform.DOMove(destSnowPos, flyTime).SetEase(Ease.InBack))
                    .Join(_prizeBoosterImg.transform.DOLocalRotate(new Vector3(_prizeBoosterImg.transform.position.x, _prizeBoosterImg.transform.position.y, -360), flyTime, RotateMode.WorldAxisAdd).SetDelay(TranslationDeltaTime))
                    .Join(_prizeBoosterImg.transform.DOScale(Vector3.zero, flyTime).SetEase(Ease.InBack))
                    .Join(_prizeBoosterImg.DOFade(0f, flyTime * 0.4f).SetDelay(flyTime * 0.6f))
                    .OnComplete(() =>
                    {
                        if (PrizeUpdated != null)
                            PrizeUpdated();
                    });
            }

            // 3rd stage
            var prizeAnim = _prizeCanvasGroup.DOFade(0f, prizeAnimLenght * 0.2f).SetDelay(prizeAnimLenght * 0.4f);

            var scaleAnim0 = transform.DOScale(0, TranslationDeltaTime).SetEase(Ease.InOutCirc);
            // Joined alongside the most recently appended step, so the fade's 0.8 s delay counts
            // from that step's start. The fade itself takes 0.4 s.
            anim.Join(prizeAnim);
            anim.Append(scaleAnim0);
            // After the card has shrunk, hides both glows, notifies the caller, and restores the
            // booster image's position and scale so the view can reveal another prize. Its alpha
            // is restored by Show.
            scaleAnim0.OnComplete(
                () =>
                {
                    PrizeGlow(false);
                    JokerGlow(false);
                    _prizeGlowImg.gameObject.SetActive(false);
                    if (onComplete != null)
                        onComplete();

                    if (BonusType != Model.SurprizeCardTypes.Coins && BonusType != Model.SurprizeCardTypes.None)
                    {
                        _prizeBoosterImg.transform.localPosition = startPos;
                        _prizeBoosterImg.transform.localScale = Vector3.one;
                    }
                }
            );
        }

        /// <summary>
        /// Flip: over 0.25 s the back image turns edge-on (90 degrees on Y), the sprite swap
        /// happens in the callback while it is invisible, and it then turns back over 0.25 s. A
        /// scale pulse to 1.1 in the first quarter, and back to 1 in the last quarter, runs
        /// alongside. Requests for the sprite already requested are ignored.
        /// </summary>
        public void SetCardSprite(Sprite sprite)
        {
            if (_newSprite == sprite)
            {
                return;
            }

            _newSprite = sprite;
            float animationDuration = 0.5f;
            // New Side Animation
            Sequence anim = DOTween.Sequence();
            RectTransform backImgTrn = _backImg.GetComponent<RectTransform>();
            anim.Append(backImgTrn.DOLocalRotate(new Vector3(0, 90, 0), animationDuration / 2, RotateMode.Fast));
            anim.AppendCallback(OnAnimationReadyToChangeBackSprite);
            anim.Append(backImgTrn.DOLocalRotate(new Vector3(0, 0, 0), animationDuration / 2, RotateMode.Fast));
            anim.Insert(0, backImgTrn.DOScale(new Vector3(1.1f, 1.1f, 1.1f), animationDuration / 4));
            anim.Insert(3 * animationDuration / 4, backImgTrn.DOScale(new Vector3(1f, 1f, 1f), animationDuration / 4));
        }

        /// <summary>
        /// Runs at the flip midpoint. The prize image is shown only for a face-up surprise card.
        /// FrontSide is pushed only for regular cards, so surprise reveals do not notify
        /// subscribers.
        /// </summary>
        public void OnAnimationReadyToChangeBackSprite()
        {

            if (BonusType == Model.SurprizeCardTypes.Coins)
            {
                _prizeCoinsImg.gameObject.SetActive(IsFrontSide && IsSurpriseCard);
            }
            else
            {
                _prizeBoosterImg.gameObject.SetActive(IsFrontSide && IsSurpriseCard);
            }
            _backImg.sprite = _newSprite;

            if (!IsSurpriseCard)
            {
                FrontSide.Value = IsFrontSide;
            }

        }

        /// <summary>
        /// Face up: plays the reveal, and when its first tilt ends sets the prize text and image
        /// and starts the flip, which is where _newSprite gets assigned. Coins with BonusAmount 25
        /// show "x25"; other types show empty text. Face down: swaps the sprite at once without
        /// animation.
        /// </summary>
        public void SetSurpriseCardSprite(Sprite sprite, Sprite prize, Action onCompleteOpenAnimation)
        {
            if (_newSprite == sprite)
            {
                return;
            }
            

            if (IsFrontSide)
            {
                // The parent's position is passed here, though SurpriseCardAnimation replaces it
                // with the screen center.
                Vector3 cardPos = transform.parent != null ? transform.parent.position : transform.position;
                SurpriseCardAnimation(cardPos, () => { _prizeText.text = (BonusType == Model.SurprizeCardTypes.Coins) ? string.Format("x{0}", BonusAmount) : string.Empty; SetPrizeImage(prize); SetCardSprite(sprite); }, onCompleteOpenAnimation);
            }
            else
            {
                _newSprite = sprite;
                _backImg.sprite = _newSprite;
            }
        }


        /// <summary>
        /// Returns false without tweening in two cases. The first is when pos is within 0.01 of the
        /// pending destination on x and y, which also clears that destination. The second is when
        /// the card is already within about 0.316 units of pos (squared distance under 0.1).
        /// Otherwise it replaces any running move, blocks raycasts for the move's duration and
        /// returns true.
        /// </summary>
        public bool AnimateLocalPositionTo(UnityEngine.Vector3 pos, Action onCompleted = null)
        {
           
            if (_destinationMovePosition != null)
            {
                if (Math.Abs(_destinationMovePosition.Value.x - pos.x) < 0.01 &&
                    Math.Abs(_destinationMovePosition.Value.y - pos.y) < 0.01)
                {
                    _destinationMovePosition = null;
                    return false;
                }
            }

            _destinationMovePosition = new Vector3(pos.x, pos.y, 0);
            if (Vector3.SqrMagnitude(_destinationMovePosition.Value - transform.localPosition) < 0.1)
            {
                _destinationMovePosition = null;
                return false;
            }

            if (_moveTween != null)
            {
                _moveTween.Kill();
                // Killing a tween does not run its OnComplete, so the flag is reset here, and the
                // replaced move's onCompleted is never called.
                _isMoveAnimating.Value = false;
            }

            if (_imageRaycastTarget != null)
            {
                _imageRaycastTarget.raycastTarget = false;
            }

            if (!_destinationMovePosition.HasValue || transform.localPosition != _destinationMovePosition.GetValueOrDefault())
            {
                _isMoveAnimating.Value = true;
            }

            var destPos = _destinationMovePosition.Value;
            // On completion the position is snapped exactly, the requested raycast state is
            // reapplied, the pending destination is cleared and onCompleted runs. Only after that
            // does IsMoveAnimating drop to false.
            _moveTween = transform.DOLocalMove(destPos, TranslationDeltaTime, false).SetEase(Ease.InOutCirc).OnComplete(() =>
            {
                transform.localPosition = destPos;
                _moveTween = null;
                IgnoreRaycast(_ignoreByGame);
                _destinationMovePosition = null;
                if (onCompleted != null)
                {
                    onCompleted();
                }
                _isMoveAnimating.Value = false;
            });

            return true;
        }

        /// <summary>
        /// Skips changes under 0.05 degrees. Otherwise it restarts the rotation tween, snapping to
        /// the exact quaternion and reapplying the requested raycast state when the tween ends.
        /// </summary>
        public void AnimateLocalRotationTo(Quaternion rot)
        {
            if (Quaternion.Angle(transform.localRotation, rot) < 0.05)
            {
                return;
            }

            if (_rotationTween != null)
            {
                _rotationTween.Kill();
            }

            _rotationTween = transform.DOLocalRotate(rot.eulerAngles, TranslationDeltaTime).SetEase(Ease.InOutCirc).OnComplete(() =>
            {
                transform.localRotation = rot;
                _rotationTween = null;
                IgnoreRaycast(_ignoreByGame);
            });
        }

        /// <summary>
        /// Only a playing sequence is stopped: it is jumped to its end without callbacks and
        /// killed, then every tween targeting the transform is killed, with completeSequence
        /// deciding whether those complete first. The field is cleared in every case.
        /// </summary>
        private void KillCurrentSequence(bool completeSequence)
        {
            if (_currentSequence != null && _currentSequence.IsPlaying())
            {
                _currentSequence.Complete(false);
                _currentSequence.Kill(completeSequence);
                DOTween.Kill(transform, completeSequence);
            }

            _currentSequence = null;
        }

        /// <summary>
        /// Refuses to run during a move tween, so the shake cannot fight it. The card scales to
        /// 1.05 over 0.1 s while a horizontal 40-unit punch (10 vibrations, 0.5 s) runs, then
        /// scales back to 1 over 0.3 s. Completion restores the starting local position unless a
        /// reparent has cleared _needUpdateCardLocalPos.
        /// </summary>
        public void PlayCantAutoDragAnimation()
        {
            if (_isMoveAnimating.Value)
            {
                Debug.Log("[CardView] Prevent PlayCantAutoDragAnimation during _isMoveAnimating!!!");
                return;
            }

            _needUpdateCardLocalPos = true;

            // Ending the previous shake before reading startPos keeps the new shake from starting
            // at a displaced position.
            KillCurrentSequence(true);
            _currentSequence = DOTween.Sequence();

            Vector3 startPos = transform.localPosition;
            _currentSequence.Append(transform.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.1f).SetEase(Ease.OutCirc));
            _currentSequence.Join(DOTween.Punch(() => transform.localPosition, v =>
            {
                if (_needUpdateCardLocalPos)
                {
                    transform.localPosition = v;
                }

            }, Vector3.right * 40, 0.5f, 10, 1));
            _currentSequence.Append(transform.DOScale(new Vector3(1f, 1f, 1f), TranslationDeltaTime).SetEase(Ease.InCirc)).OnComplete(() =>
            {
                if (_needUpdateCardLocalPos)
                {
                    transform.localPosition = startPos;
                    _needUpdateCardLocalPos = false;
                }
            });
        }
    }
}
