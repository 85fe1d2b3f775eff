/*
 * Groups the hint, joker, magnet and undo booster buttons and the lobby button into one panel,
 * exposing their positions, stored prices and click events. Price and usage updates are forwarded
 * to each BoosterButton. The joker also has a lock flow that flashes a tutorial bubble for about
 * two seconds, and magnet usage shows or hides a MagnetAnimated view. ClenupEvents drops every
 * click listener and returns joker and magnet to not-in-use.
 */
namespace View
{
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;
    using System;
    using DG.Tweening;
    using UniRx;

    public class BoosterButtonsPanel : ViewBase
	{
		[SerializeField]
		BoosterButton hintButton;
		[SerializeField]
		BoosterButton jokerButton;
		[SerializeField]
		BoosterButton magnetButton;
        [SerializeField]
        BoosterButton undoButton;
        [SerializeField]
        Button lobbyButton;

	    [SerializeField]
	    GameObject _tutorialTextBubble;
	    [SerializeField] 
	    private MagnetAnimated magnetAnimated;

        public Vector3 hintButtonPosition
		{
			get
			{
				return hintButton.transform.position;
			}
		}

        public float hintButtonPrice
        {
            get
            {
                return hintButton.SettedPrice;
            }
        }

		public Vector3 jokerButtonPosition
		{
			get
			{
				return jokerButton.transform.position;
			}
		}

        public float jokerButtonPrice
        {
            get
            {
                return jokerButton.SettedPrice;
            }
        }

        public Vector3 magnetButtonPosition
		{
			get
			{
				return magnetButton.transform.position;
			}
		}

        public float magnetButtonPrice
        {
            get
            {
                return magnetButton.SettedPrice;
            }
        }

        public Vector3 undoButtonPosition
		{
			get
			{
				return undoButton.transform.position;
			}
		}

        public float undoButtonPrice
        {
            get
            {
                return undoButton.SettedPrice;
            }
        }

        /// <summary>
        /// These accessors forward to the button's UnityEvent, so listeners are stored on the
        /// Button and removal matches the delegate that was added.
        /// </summary>
        public event UnityAction hintPressed
		{
			add
			{
				hintButton.OnClick.AddListener(value);
			}
			remove
			{
				hintButton.OnClick.RemoveListener(value);
			}
		}

		public event UnityAction jokerPressed
		{
			add
			{
				jokerButton.OnClick.AddListener(value);
			}
			remove
			{
				jokerButton.OnClick.RemoveListener(value);
			}
		}

		public event UnityAction magnetPressed
		{
			add
			{
				magnetButton.OnClick.AddListener(value);
			}
			remove
			{
				magnetButton.OnClick.RemoveListener(value);
			}
		}

        public event UnityAction undoPressed
		{
			add
			{
                undoButton.OnClick.AddListener(value);
			}
			remove
			{
                undoButton.OnClick.RemoveListener(value);
			}
		}

		public override void ClenupEvents()
		{
			base.ClenupEvents();

			hintButton.OnClick.RemoveAllListeners();
			jokerButton.OnClick.RemoveAllListeners();
			magnetButton.OnClick.RemoveAllListeners();
            undoButton.OnClick.RemoveAllListeners();
		    // With exitToLastPrice the joker goes back to showing its stored price; the magnet,
		    // reset without it, shows "Disabled".
		    UpdateJokerUseState(false,false);
            UpdateMagnetUseState(false);
		}


		public void UpdateJokerUseState(bool inUsage, bool isUsed = false)
		{
		    // The state is checked before the update, so the bubble appears only when use is
		    // reported while already Locked; the first such report just locks the button.
		    if (isUsed && jokerButton.CurrentState == BoosterButton.BoosterButtonStates.Locked)
		    {
		        ShowLockedJockerBubble();
		    }
            // exitToLastPrice is always true for the joker, so leaving use brings its price back.
            jokerButton.SetUsageState(inUsage, Model.BoosterType.Joker, true, isUsed);
		}

		public void UpdateMagnetUseState(bool inUsage)
		{
		    // magnetAnimated is optional; with none assigned only the button is updated.
		    if (magnetAnimated != null && inUsage)
		    {
		        magnetAnimated.Show();
		    }
		    else if (magnetAnimated != null)
		    {
		        magnetAnimated.Hide();
		    }
			// The magnet never restores its price here; leaving use shows "Disabled" until
			// SetMagnetPrice runs again.
			magnetButton.SetUsageState(inUsage, Model.BoosterType.Magnet, false, false);
		}


		
		public void SetHintPrice(float price, int count)
		{
			hintButton.SetPrice(price, count, Model.BoosterType.Hint);
		}

		public void SetUndoPrice(float price, int count)
		{
			undoButton.SetPrice(price, count, Model.BoosterType.Undo);
		}

		/// <summary>
		/// The bomb price goes to the joker button.
		/// </summary>
		public void SetBombPrice(float price, int count)
		{
			jokerButton.SetPrice(price, count, Model.BoosterType.Joker);
		}

		public void SetMagnetPrice(float price, int count)
		{
			magnetButton.SetPrice(price, count, Model.BoosterType.Magnet);
		}


		public void SetBoosterEnable(Model.BoosterType type, bool isEnabled)
		{
			switch (type)
			{
				case Model.BoosterType.Hint:
					hintButton.interactible = isEnabled;
					break;
				// Unlike the other cases, Joker toggles every booster button and the lobby button
				// together.
				case Model.BoosterType.Joker:
					jokerButton.interactible = isEnabled;
                    hintButton.interactible = isEnabled;
                    magnetButton.interactible = isEnabled;
                    undoButton.interactible = isEnabled;
                    lobbyButton.interactable = isEnabled;
					break;
				case Model.BoosterType.Magnet:
					magnetButton.interactible = isEnabled;
					break;
                case Model.BoosterType.Undo:
					undoButton.interactible = isEnabled;
					break;
			}
		}

        /// <summary>
        /// Touches only the named button, including for Joker, so the tutorial can enable boosters
        /// one at a time.
        /// </summary>
        public void SetBoosterEnableInTutorial(Model.BoosterType type, bool isEnabled)
        {
            switch (type)
            {
                case Model.BoosterType.Hint:
                    hintButton.interactible = isEnabled;
                    break;
                case Model.BoosterType.Joker:
                    jokerButton.interactible = isEnabled;
                    break;
                case Model.BoosterType.Magnet:
                    magnetButton.interactible = isEnabled;
                    break;
                case Model.BoosterType.Undo:
                    undoButton.interactible = isEnabled;
                    break;
            }
        }

        /// <summary>
        /// Gives the world position of the joker button's first child, not of the button itself.
        /// </summary>
        public Vector3 JokerPostion
        {
            get
            {
                Transform t = jokerButton.transform.GetChild(0);
                if (t!=null)
                {
                    return t.transform.position;
                }
                return Vector3.zero;
            }
        }

        private void ShowLockedJockerBubble()
        {
            // While the bubble is visible, repeat calls do nothing, so flashes never overlap.
            if (!_tutorialTextBubble.activeSelf)
            {
                _tutorialTextBubble.SetActive(true);

                var bubbleCanvasGroup = _tutorialTextBubble.GetComponent<CanvasGroup>();

                // Alpha is reset to 0 so the fade-in always starts from invisible.
                bubbleCanvasGroup.alpha = 0;
                bubbleCanvasGroup.DOFade(1.0f, 0.2f);

                // After 2 s a 0.4 s fade-out runs and deactivates the bubble on completion, which
                // lets the activeSelf check pass again.
                Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(_ =>
                {
                    bubbleCanvasGroup.DOFade(0f, 0.4f).OnComplete(() => 
                    {
                        _tutorialTextBubble.SetActive(false);
                    });
                });
            }
        }

        public void SetJokerLimitationTextToTutorialBuble(string bubbleText)
        {
            // Passing true finds the Text even while the bubble is inactive.
            Text bubbleTarget = _tutorialTextBubble.GetComponentInChildren<Text>(true);
            if (bubbleTarget != null)
            {
                bubbleTarget.text = bubbleText;
            }
        }
    }
}
