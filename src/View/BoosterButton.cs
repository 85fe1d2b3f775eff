/*
 * Drives one booster button's label, coin icon and alpha from a price, a free-use count and a
 * usage flag. SetPrice records the price and count and shows a coin price, "xN" or "FREE";
 * SetUsageState overrides that with Locked ("USED"), InUse ("Active") or "Disabled", or restores
 * the recorded price. The two call each other through the stored _inUse and _exitToLastPrice
 * flags.
 */
using DG.Tweening;

namespace View
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Button))]
    public class BoosterButton : ViewBase
    {
        public enum BoosterButtonStates
        {
            Free,
            NotFree,
            InUse,
            Locked
        }

        [SerializeField]
        private Text priceText;

        [SerializeField]
        private RectTransform coinIcon;
        

        /// <summary>
        /// Filled lazily by GetButton, so button access works whenever it is first needed.
        /// </summary>
        private Button myButton;

        private float lastPrice;

        private int _freeUseCount;
        private bool _inUse;
        /// <summary>
        /// Kept so a SetPrice arriving during use re-applies the same usage call.
        /// </summary>
        private bool _exitToLastPrice;

        private BoosterButtonStates _currentState;

        public Button.ButtonClickedEvent OnClick
        {
            get
            {
                return GetButton().onClick;
            }
        }

        public float SettedPrice
        {
            get { return lastPrice; }
        }

        void Awake()
        {
            // Price 0 with count 0 on Hint shows "FREE" with no coin icon.
            SetPrice(0, 0, Model.BoosterType.Hint);
        }

        Button GetButton()
        {
            return myButton ?? (myButton = GetComponent<Button>());
        }

        public bool interactible
        {
            get
            {
                return GetButton().interactable;
            }
            set
            {
                GetButton().interactable = value;
            }
        }

        public BoosterButtonStates CurrentState
        {
            get { return _currentState; }
        }

        /// <summary>
        /// Branch order matters: a locked-as-used flag wins over inUsage.
        /// </summary>
        public void SetUsageState(bool inUsage, Model.BoosterType type, bool exitToLastPrice = false, bool isLockedAsUsed = false)
        {
            _inUse = inUsage;
            _exitToLastPrice = exitToLastPrice;
            if (isLockedAsUsed)
            {
                SetLayout(BoosterButtonStates.Locked);
                coinIcon.gameObject.SetActive(false);
                priceText.text = "USED";
            }
            else if (inUsage)
            {
                SetLayout(BoosterButtonStates.InUse);
                coinIcon.gameObject.SetActive(false);
                priceText.text = "Active";
            }
            else if (exitToLastPrice)
            {
                // _inUse is already false here, so SetPrice shows the stored price instead of
                // calling back into this method.
                SetPrice(lastPrice, _freeUseCount, type);
            }
            else
            {
                // Neither used, in use nor restoring: the layout is Free, yet the label reads
                // "Disabled".
                SetLayout(BoosterButtonStates.Free);
                coinIcon.gameObject.SetActive(false);
                priceText.text = "Disabled";
            }
        }

        public void SetPrice(float price, int count, Model.BoosterType type)
        {
            lastPrice = price;
            _freeUseCount = count;
            coinIcon.gameObject.SetActive(false);

            // While in use the new price and count are stored but the usage label is re-shown;
            // they appear once use ends with exitToLastPrice.
            if (_inUse)
            {
                SetUsageState(_inUse, type, _exitToLastPrice, false);
                return;
            }

            // A price of at least 0.01 or any nonzero count gives NotFree; price 0.005 with count
            // 0 stays Free.
            var state = (price >= 0.01f) || (count != 0) ? BoosterButtonStates.NotFree : BoosterButtonStates.Free;

            SetLayout(state);

            // A coin price shows only when there are no free uses: price 25, count 0 shows "25"
            // with the coin, while count 3 shows "x3" whatever the price.
            if ((state == BoosterButtonStates.NotFree) && (count == 0))
            {
                priceText.text = price.ToString("0");
                coinIcon.gameObject.SetActive(true);
            }
            else
            {
                if (count > 0)
                    priceText.text = string.Format("x{0}", count);
                else if (type != Model.BoosterType.Magnet)
                {
                    priceText.text = "FREE";
                    coinIcon.gameObject.SetActive(false);
                }
            }
        }

        private void SetLayout(BoosterButtonStates state)
        {
            _currentState = state;

            var button = GetButton();
            // Only Locked dims the target graphic to half alpha; every other state restores full
            // alpha.
            button.targetGraphic.GetComponent<Image>().SetAlpha(state == BoosterButtonStates.Locked ? 0.5f : 1f);
        }
    }
}
