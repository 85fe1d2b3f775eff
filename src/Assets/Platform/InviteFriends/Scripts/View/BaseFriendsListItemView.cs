/*
 * Base for recycled rows in an infinity scroll list of friends. Reload binds a row to the model at
 * a given index, which the subclass supplies. It rewires the toggle, mirrors the model's selection
 * into it, and loads the avatar through the shared SpriteLoader. A load starts only when the URL
 * differs from the row's last one. Results are applied only if they still match the row's current
 * model, so a recycled row does not show a stale image.
 */
using System;
using Assets.Platform.ImageCacher;
using Assets.Platform.InviteFriends.Scripts.Models.Abstractions;
using Assets.Platform.WebApi.Core;
using RenbeVik.InfinityScrollView;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Assets.Platform.Common;

namespace Assets.Platform.InviteFriends.Scripts.View
{
    public abstract class BaseFriendsListItemView : InfinityBaseItem
    {
        [Inject] private WebImageCacher _imagecCacher;
        [SerializeField] private Sprite _spriteDefault;
        [SerializeField] private Text _friendNameText;
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _avatar;
        [SerializeField] private Sprite emptySprite;

        protected int CurrIndex { get; private set; }

        /// <summary>
        /// The URL shown on the previous Reload. It is compared with the new URL to skip reloading
        /// the same avatar.
        /// </summary>
        private string _oldUserAvatar;
        private string _urlAvatar = string.Empty;
        /// <summary>
        /// Started on the SpriteLoader singleton rather than on this row, so it has to be stopped
        /// there.
        /// </summary>
        private Coroutine _currCoroutine;
        private bool isCoinsImageLoaded;
        private IFBFriendModel _friendModel;
        private System.IDisposable _selectorListener;

        public override void Reload(InfinityScrollView infinity, int index)
        {
            base.Reload(infinity, index);
            CurrIndex = index;

            if (_toggle != null)
            {
                // Rows are reused, so old listeners are removed first to keep one handler per row.
                _toggle.onValueChanged.RemoveAllListeners();
                _toggle.onValueChanged.AddListener(OnSelectToggleChanged);
            }

            _friendModel = GetFriendModelByIndex(index);
            _friendNameText.text = _friendModel.FullName.Value;
            _urlAvatar = _friendModel.IconURL.Value;

            // The row stops listening to the previous friend. ReactiveProperty emits its current
            // value on subscribe, so the toggle syncs at once.
            _selectorListener?.Dispose();
            _selectorListener = _friendModel.IsSelected.Subscribe(value => 
            {
                if (_toggle != null)
                {
                    _toggle.isOn = value;
                }

            });

            if (string.IsNullOrEmpty(_urlAvatar))
            {
                _avatar.sprite = _spriteDefault;
            }
            else
            {
                // The default sprite is shown while loading, and a pending load for the old URL is
                // stopped.
                if (_oldUserAvatar != _urlAvatar)
                {
                    _avatar.sprite = _spriteDefault;
                    StopAllCoroutines();
                    if (_currCoroutine != null)
                    {
                        Singleton<SpriteLoader>.Instance.StopCoroutine(_currCoroutine);
                        _currCoroutine = null;
                    }
                    _currCoroutine = Singleton<SpriteLoader>.Instance.GetSprite(_urlAvatar, (Sprite sprite, string url) =>
                    {
                        if (sprite)
                        {
                            // Checked against the current model because the row may have been
                            // rebound to another friend before this load finished.
                            if (url == _friendModel.IconURL.Value)
                            {
                                _avatar.sprite = sprite;
                            }
                        }
                        else
                        {
                            _avatar.sprite = _spriteDefault;
                        }
                    });
                }
            }
            // Recorded even when the URL is empty, so a later non-empty URL always triggers a
            // load.
            _oldUserAvatar = _urlAvatar;
        }

        public void OnClickItem()
        {
            // Logs a 1-based position.
            Debug.Log($"OnItemClick index={Index + 1}");
        }

        /// <summary>
        /// The index is the row's position in the scroll list, and the subclass resolves it against
        /// its own model.
        /// </summary>
        protected abstract IFBFriendModel GetFriendModelByIndex(int index);

        protected abstract void OnSelectToggleChanged(bool val);
    }
}
