/*
 * Supplies sprites by URL through ResourceLoaderManager. If the sprite is already in its memory
 * cache, the callback runs at once. Otherwise a coroutine waits 0.6 seconds and then starts the
 * download. Each callback also receives the requested URL, so callers can match results to
 * requests. An empty URL or a failed download passes a null sprite.
 */
using System;
using System.Collections;
using RenbeVik.Samples;
using UnityEngine;
using Assets.Platform.WebApi.Core;

namespace Assets.Platform.Common
{
    public class SpriteLoader : Assets.Platform.WebApi.Core.Singleton<SpriteLoader>
    {
        public Coroutine GetSprite(string url, Action<Sprite, string> callback)
        {
            var sp = ResourceLoaderManager.Instance.GetMemorySprite(url);
            if (sp != null)
            {
                callback(sp, url);
                // Returning null means no coroutine was started because the callback has already
                // run.
                return null ;
            }
            Debug.Log("Load new sprite image = " + url);
            return StartCoroutine(Load(url, callback));
        }

        public bool IsSpriteCached(string url)
        {
            return ResourceLoaderManager.Instance.GetMemorySprite(url) != null;
        }

        public void RemoveSprite(string url)
        {
            // Removal fetches the manager's WWW entry for the URL and hands it back to the manager
            // to be disposed.
            var www = ResourceLoaderManager.Instance.GetWWW(url);
            ResourceLoaderManager.Instance.DisposeWWW(url, www);
        }

        private IEnumerator Load(string url, Action<Sprite, string> callback)
        {
            //to slowdown download process
            yield return new WaitForSeconds(0.6f);
            
            // A null or empty URL skips the download and reports a null sprite straight away.
            if (!String.IsNullOrEmpty(url))
            {
                ResourceLoaderManager.Instance.DownloadSpriteCustom(url, (res =>
                {
                    if (res != null)
                    {
                        callback(res.sprite, url);
                    }
                    else
                    {
                        Debug.LogError("Can't load image: " + url);
                        callback(null, url);
                    }
                }));
            }
            else
            {
                callback(null, url);
            }
        }
    }
}
