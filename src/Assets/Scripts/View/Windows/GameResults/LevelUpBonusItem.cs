/*
 * Unity component for one level-up bonus entry; it shows an item's sprite and amount text through
 * two UI references assigned in the Inspector, and keeps a settable item name.
 */
using UnityEngine;
using UnityEngine.UI;
using View;

namespace Assets.Scripts.View.Windows.GameResults
{
    public class LevelUpBonusItem : MonoBehaviour
    {
        public string ItemName { get; set; }

        [SerializeField]
        private Image _itemImage;
        [SerializeField]
        private Text _itemAmountLabel;

        public void SetSprite(Sprite sprite)
        {
            _itemImage.sprite = sprite;
        }

        public void SetAmountLabelText(string text)
        {
            _itemAmountLabel.text = text;
        }
    }
}
