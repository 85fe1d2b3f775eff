/*
 * Shows a player avatar in an Image. With no URL it shows the default sprite. Otherwise it cancels
 * any earlier request and asks the shared SpriteLoader for the sprite at the URL, then applies the
 * sprite when it arrives. SetUrl stores the URL and loads at once; Start loads whatever URL is
 * already set.
 */
using Assets.Platform.Common;
using Assets.Platform.WebApi.Core;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.PlayerStats.Scripts
{
    public class PlayerFbIcon : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Sprite _defaultSprite;

		private string _avatarUrl;
		private Coroutine _currCoroutine;

		private void Start()
        {
            LoadAvatar();
        }

        public void SetUrl(string url, Action onReadyCallback = null)
        {
            _avatarUrl = url;
            LoadAvatar(onReadyCallback);
        }


		private void LoadAvatar(Action onReadyCallback = null, bool forceLoading = false)
		{
			if (string.IsNullOrEmpty(_avatarUrl))
			{
				_icon.sprite = _defaultSprite;
				return;
			}

			// The request coroutine runs on the SpriteLoader, not on this component, so
			// StopAllCoroutines can't end it; it has to be stopped through the loader by its
			// handle.
			StopAllCoroutines();
			if (_currCoroutine != null)
			{
				Singleton<SpriteLoader>.Instance.StopCoroutine(_currCoroutine);
				_currCoroutine = null;
			}

			// Only an uncached URL resets the icon to the default while loading; for a cached one
			// the current sprite stays until the callback replaces it.
			if (!Singleton<SpriteLoader>.Instance.IsSpriteCached(_avatarUrl))
			{
				_icon.sprite = _defaultSprite;
			}

			if(forceLoading)
			{
				Singleton<SpriteLoader>.Instance.RemoveSprite(_avatarUrl);
			}

			_currCoroutine = Singleton<SpriteLoader>.Instance.GetSprite(_avatarUrl, (sprite, url) =>
			{
				if (sprite)
				{
					// A result for a URL that has since been replaced is dropped, so the newest
					// SetUrl wins. A failed load still shows the default sprite, and the callback
					// runs in both cases.
					if (url == _avatarUrl)
					{
						_icon.sprite = sprite;
					}
				}
				else
				{
					_icon.sprite = _defaultSprite;
				}

				if (onReadyCallback != null)
				{
					onReadyCallback.Invoke();
				}
			});
		}


	}
}
