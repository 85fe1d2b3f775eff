using UnityEngine;
using UnityEngine.UI;

public class ShaderReapply : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Looks the shader up by name at runtime; it must be included in the build or Find returns
        // null.
        Shader shaderSprite = Shader.Find("Alpha Masked/Sprites Alpha Masked - World Coords");
        
        var image = GetComponent<Image>();
        image.material.shader = shaderSprite;       
    }
}
