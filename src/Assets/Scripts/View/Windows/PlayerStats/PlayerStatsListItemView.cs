/*
 * One row of the player stats list. When the infinite scroll view reloads a row, the row pulls its
 * name and value from the injected window model by row index. It then picks one of two backgrounds
 * so rows alternate.
 */
using Assets.Scripts.Models.Common;
using RenbeVik.InfinityScrollView;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.View.Windows.PlayerStats
{
    public class PlayerStatsListItemView : InfinityBaseItem
    {
        [SerializeField] Image _bg1;
        [SerializeField] Image _bg2;
        [SerializeField] Text _name;
        [SerializeField] Text _value;

        [Inject] PlayerStatsWindowModel _playerStatsWindowModel;

        public override void Reload(InfinityScrollView infinity, int index)
        {
            base.Reload(infinity, index);

            var info = _playerStatsWindowModel.GetItemByIndex(index);
            _name.text = info.Name;
            _value.text = info.Value;

            // Odd rows show _bg2 and even rows _bg1. For example, row 0 gets _bg1 and row 3 gets
            // _bg2.
            if (index % 2 > 0)
            {
                _bg1.gameObject.SetActive(false);
                _bg2.gameObject.SetActive(true);
            }
            else
            {
                _bg1.gameObject.SetActive(true);
                _bg2.gameObject.SetActive(false);
            }
        }
    }
}
