/*
 * Gives the Graphic a material built from the HSLShader shader, which all instances share. Each
 * vertex's color is replaced with the hue, saturation, lightness and alpha values, each mapped
 * into a byte. The range minimum and maximum are written into uv1. ExecuteInEditMode makes Awake
 * assign the material in the editor as well.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic)), ExecuteInEditMode]
public class UIHSL : BaseMeshEffect
{
    private const string ShaderName = "HSLShader";
    
    private static Material _sharedMaterial;
    private static bool     _isMaterialCreated;


    [SerializeField] private float _HSLRangeMin;
    [SerializeField] private float _HSLRangeMax = 1;
    [SerializeField] private float _hue;
    [SerializeField] private float _saturation;
    [SerializeField] private float _lightness;
    [SerializeField] private float _alpha;

    private static Material SharedMaterial
    {
        get
        {
            if (_isMaterialCreated == false)
            {
                // The flag is set before the shader lookup, so the material is created only once
                // per domain. Every later call returns the stored value, whatever the lookup
                // produced.
                _isMaterialCreated = true;
                var shader = Shader.Find(ShaderName);
                _sharedMaterial = new Material(shader);
                Debug.Log($"[{nameof(UIHSL)}] | shader == null:{shader == null} | shader?.isSupported:{shader?.isSupported} | shader?.name:{shader?.name}");
            }

            return _sharedMaterial;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        UpdateMaterial();
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        for (int i = 0, count = vh.currentVertCount; i < count; ++i)
        {
            var vertex = new UIVertex();
            vh.PopulateUIVertex(ref vertex, i);
            // The vertex's own color is discarded, and all four channels carry the adjustment
            // values instead.
            vertex.color = new Color32(ToByte(_hue), ToByte(_saturation), ToByte(_lightness), ToByte(_alpha));
            vertex.uv1 = new Vector2(_HSLRangeMin, _HSLRangeMax);
            vh.SetUIVertex(vertex, i);
        }
    }

    private void UpdateMaterial()
    {
        graphic.material = SharedMaterial;
    }

    private static byte ToByte(float value)
    {
        // Maps -1..1 onto 0..255. For example, -1 gives 0 and 1 gives 255, while 0 gives 127.5,
        // which the cast truncates to 127.
        value = (value + 1) / 2;
        return (byte)(255f * value);
    }
}
