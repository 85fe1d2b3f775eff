// Stand-in for the Unity engine's SpriteAtlas (UnityEngine.U2D): packed art is not here, so each
// name gives its own blank sprite.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public Sprite GetSprite(string name)
        {
            if (!sprites.TryGetValue(name, out Sprite s)) sprites[name] = s = new Sprite { name = name };
            return s;
        }
    }
}
