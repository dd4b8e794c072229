// Stand-in for UnityEngine's Renderer, MeshRenderer and LineRenderer (the engine is not available
// here): they hold a material and tell their bounds; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material m_Material;
        private bool ownsMaterial;

        /// <summary>The material shared with other renderers; a plain one when none was given.</summary>
        public Material sharedMaterial
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material(Shader.Find("Standard"));
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                ownsMaterial = false;
            }
        }

        /// <summary>This renderer's own copy of the material, made on first use as the engine does.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    Material shared = sharedMaterial;
                    m_Material = new Material(shared) { name = shared.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return m_Material;
            }
            set => sharedMaterial = value;
        }

        /// <summary>World bounds: a unit box at the object's position, scaled as the object is.</summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
    }
}
