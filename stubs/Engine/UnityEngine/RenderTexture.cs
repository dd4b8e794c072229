// Stand-in for UnityEngine.RenderTexture (the engine is not available here): a texture of a given size
// that cameras and video players may target; nothing is rendered into it.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        /// <summary>Bits of the depth buffer (0 is none).</summary>
        public int depth { get; set; }

        /// <summary>Frees the texture's memory on the graphics card; there is none here.</summary>
        public void Release()
        {
        }
    }
}
