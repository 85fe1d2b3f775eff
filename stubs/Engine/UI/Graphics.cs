// Stand-in for Unity's UGUI graphics (UnityEngine.UI): Graphic, Image, Text,
// GraphicRaycaster and the mesh-effect family (BaseMeshEffect, VertexHelper, Shadow, Outline).
// They hold their state; nothing is drawn, so no mesh is ever built.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Graphics and mesh effects keep colour, material, sprite and text values as plain fields that
    /// callers set and read back; effects never touch a mesh.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        // As in Unity, a graphic with no material of its own reports the shared default UI material.
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : DefaultMaterial; }
            set { m_Material = value; }
        }

        private static Material DefaultMaterial => s_DefaultMaterial ?? (s_DefaultMaterial = new Material((Shader)null) { name = "Default UI Material" });
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] private int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        // No font is rasterised: an estimate of half the font size per visible character of the
        // longest line (rich-text tags skipped).
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0, current = 0;
                bool inTag = false;
                foreach (char c in m_Text)
                {
                    if (c == '<') inTag = true;
                    else if (c == '>' && inTag) inTag = false;
                    else if (c == '\n') current = 0;
                    else if (!inTag) longest = Mathf.Max(longest, ++current);
                }
                return longest * m_FontSize * 0.5f;
            }
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }

    /// <summary>
    /// This stub has no way to add vertices, so currentVertCount stays 0, unlike Unity's, which is
    /// filled while a graphic's mesh is built.
    /// </summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();

        public int currentVertCount => m_Vertices.Count;

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = m_Vertices[i];

        public void SetUIVertex(UIVertex vertex, int i) => m_Vertices[i] = vertex;
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        private Graphic m_Graphic;

        protected Graphic graphic => m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>());

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }

        /// <summary>
        /// Empty here, unlike Unity's Shadow, which adds an offset copy of every vertex in the
        /// effect colour; Outline inherits this empty body, so it adds nothing either.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
        }
    }

    public class Outline : Shadow
    {
    }
}
