/*
 * Puts the atlas sprite named by a country code onto this object's Image component.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Assets.Platform.CountriesFlags
{
    public class FlagHolder : MonoBehaviour
    {
        [SerializeField] private SpriteAtlas _spriteAtlas;
        
        public void SetFlagByCountryCode(string code)
        {
            // A code that the atlas doesn't contain falls back to the sprite named "xx".
            var sprite = _spriteAtlas.GetSprite(code) ?? _spriteAtlas.GetSprite("xx");
            var image = GetComponent<Image>();
            image.sprite = sprite;
        }
    }
}
