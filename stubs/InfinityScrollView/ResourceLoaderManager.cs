// Stand-in for RenbeVik's sample ResourceLoaderManager: downloads images by URL through the engine's WWW
// and keeps the sprites (and their WWW) in memory by URL.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RenbeVik.Samples
{
    public class ResourceLoaderManager : MonoBehaviour
    {
        public class SpriteResource
        {
            public Sprite sprite;
        }

        private static ResourceLoaderManager instance;

        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        private readonly Dictionary<string, WWW> wwws = new Dictionary<string, WWW>();

        public static ResourceLoaderManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("ResourceLoaderManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<ResourceLoaderManager>();
                }
                return instance;
            }
        }

        public Sprite GetMemorySprite(string url)
        {
            Sprite sprite;
            return url != null && sprites.TryGetValue(url, out sprite) ? sprite : null;
        }

        public WWW GetWWW(string url)
        {
            WWW www;
            return url != null && wwws.TryGetValue(url, out www) ? www : null;
        }

        public void DisposeWWW(string url, WWW www)
        {
            if (www != null) www.Dispose();
            if (url == null) return;
            sprites.Remove(url);
            wwws.Remove(url);
        }

        public void DownloadSpriteCustom(string url, Action<SpriteResource> callback)
        {
            StartCoroutine(Download(url, callback));
        }

        private IEnumerator Download(string url, Action<SpriteResource> callback)
        {
            var sprite = GetMemorySprite(url);
            if (sprite == null)
            {
                var www = new WWW(url);
                while (!www.isDone) yield return null;
                var texture = string.IsNullOrEmpty(www.error) ? www.texture : null;
                if (texture == null)
                {
                    callback(null);
                    yield break;
                }
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprites[url] = sprite;
                wwws[url] = www;
            }
            callback(new SpriteResource { sprite = sprite });
        }
    }
}
