/*
 * Spins the prize wheel in two LeanTween phases. An accelerating run covers several full turns,
 * then a decelerating run settles the wheel, and a shader blur fades in and out around the fast
 * part. At the end of the first phase the prize labels are reordered by the index given to
 * SetWinIndex while the wheel is blurred. About a second after the wheel settles,
 * OnAnimationFinished is raised.
 */
using System;
using System.Linq;
using Assets.Platform.Common;
using Assets.Platform.WebApi.DTO.MiniGames;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class WheelAnimation : MonoBehaviour {
  private const float FullDegree = 360;
  private const float StopDegree = 90;

  [SerializeField]
  private float _rotationTime = 3f;
  [SerializeField]
  private float _finishTime = 3f;
  [SerializeField]
  private float _loops = 3f;
  [SerializeField]
  private float _easeOvershoot = 0.3f;

  [Header("Prizes")]
  [SerializeField]
  private Text[] _prizes;

  [Header("Rotation")]
  [SerializeField]
  private Transform _target;

  [SerializeField]
  private Material _blurMat;
  [Header("Blur")]
  [SerializeField]
  private float _maxBlur = 0.006f;
  [SerializeField]
  private float _blurStartDelay = 2f;

  private int _blurId;
  private int _winIndex;
  private int _currentWinIndex;

  public event Action OnAnimationFinished;

  private void Awake() {
    _blurId = Shader.PropertyToID("_blur");
    _blurMat.SetFloat(_blurId, 0);
  }

  /// <summary>
  /// Writes slot amounts into labels by index; extra labels keep their text and extra slots are
  /// ignored. Null or empty slots change nothing.
  /// </summary>
  public void Init(SpinWheelSlot[] slots) {

      if (slots == null || slots.Length == 0)
        return;

      for (int i = 0; i < _prizes.Length; i++) {
        if (i < slots.Length) {
          _prizes[i].text = slots[i].Amount.LongToStr(true);
        }
      }
  }

  public void SetWinIndex(int winIndex) {
    _winIndex = winIndex;
  }

  /// <summary>
  /// With the defaults of 3 loops, the first phase tweens x toward -1170 degrees over 3 s, and Stop
  /// then tweens toward -990. The blur starts 2 s in and ramps over 0.9 s (3 × 0.3).
  /// </summary>
  public void PlayAnimation() {
    LeanTween.value(this.gameObject, (val, ratio) => {
      _target.eulerAngles = new Vector3(val, 0, 0);
    }, Math.Abs(_target.eulerAngles.x), -(FullDegree * _loops + StopDegree), _rotationTime).setEase(LeanTweenType.easeInBack)
      .setOvershoot(_easeOvershoot).setOnComplete(Stop);
    LeanTween.value(this.gameObject, (val, ratio) => {
      _blurMat.SetFloat(_blurId, val);
    }, 0, _maxBlur, _rotationTime * _easeOvershoot).setDelay(_blurStartDelay);

    LeanTween.delayedCall(this.gameObject, _rotationTime, UpdatePrizes);
  }

  private void Stop() {
    LeanTween.value(this.gameObject, (val, ratio) => {
      _target.eulerAngles = new Vector3(val, 0, 0);
    }, Math.Abs(_target.eulerAngles.x), -(FullDegree * _loops - StopDegree), _finishTime).setEase(LeanTweenType.easeOutBack)
      .setOvershoot(_easeOvershoot);
    LeanTween.value(this.gameObject, (val, ratio) => {
      _blurMat.SetFloat(_blurId, val);
    }, _maxBlur, 0, _finishTime * _easeOvershoot).setOnComplete(() => {
      Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => {
        OnAnimationFinished?.Invoke();
      });
    });
  }

  private void UpdatePrizes() {
    // Offset from the last applied win index, wrapped into range: with 16 labels, a current index
    // of 5 and a new index of 2 give -3, which becomes 13.
    int diff = _winIndex - _currentWinIndex;
    if (diff < 0)
      diff = _prizes.Length + diff;
    var labels = _prizes.Select(x => x.text).ToList().Shift(diff);
    for (int i = 0; i < _prizes.Length; i++) {
      _prizes[i].text = labels[i];
    }

    _currentWinIndex = _winIndex;
  }
}
