/*
 * Drives the store button's bonus-ready visuals. When the state turns on, the coin scales in with
 * DOTween, and the glow and blink images appear once that tween finishes. Turning it off hides all
 * three. A call with an unchanged state is ignored, so RestartAnimation toggles off and then on to
 * replay the effect.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LobbyStoreButtonHolder : MonoBehaviour
{
    [SerializeField] private Image _bonusCoin;
    [SerializeField] private Image _buttonGlow;
    [SerializeField] private Image _buttonBlink;
    [SerializeField] private Button _storeButton;
    
    /// <summary>
    /// Starts false, so an initial call with false changes nothing.
    /// </summary>
    private bool _prevState;

    public Button StoreButton => _storeButton;

    public void ChangeBonusReadyState(bool state)
    {
        if (state == _prevState)
        {
            return;
        }

        _prevState = state;
        _bonusCoin.gameObject.SetActive(state);
        _buttonGlow.gameObject.SetActive(false);
        _buttonBlink.gameObject.SetActive(false);
        _buttonGlow.SetAlpha(0);
        
        if (state)
        {
            // Starting from zero scale makes the coin grow over 1 second before the glow and blink
            // show.
            _bonusCoin.transform.localScale = Vector3.zero;
            _bonusCoin.transform.DOScale(Vector3.one, 1f).SetEase(Ease.InOutBack).OnComplete(()=>
            {
                _buttonGlow.gameObject.SetActive(true);
                _buttonBlink.gameObject.SetActive(true);
            });
        }
    }

    public void RestartAnimation()
    {
        // The animation restarts only while the bonus is shown.
        if (!_prevState)
        {
            return;
        }
        ChangeBonusReadyState(false);
        ChangeBonusReadyState(true);
    }
}
