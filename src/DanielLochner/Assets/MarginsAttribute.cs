using UnityEngine;

namespace DanielLochner.Assets
{
    /// <summary>
    /// Adds the specified margins before and after the decorated property in the Inspector.
    /// <para>
    /// Useful when controlling the placement of properties in the Inspector.
    /// </para>
    /// </summary>
    public class MarginsAttribute : PropertyAttribute
    {
        /// <summary>
        /// The number of pixels to space above the decorated property in the Inspector.
        /// </summary>
        public int TopMargin
        {
            get;
            set;
        }
        
        /// <summary>
        /// The number of pixels to space below the decorated property in the Inspector.
        /// </summary>
        public int BottomMargin
        {
            get;
            set;
        }
        
        /// <inheritdoc cref="MarginsAttribute"/>
        /// <param name="topMargin">The number of pixels to space above the decorated property in the Inspector.</param>
        /// <param name="bottomMargin">The number of pixels to space below the decorated property in the Inspector.</param>
        public MarginsAttribute(int topMargin, int bottomMargin)
        {
            TopMargin = topMargin;
            BottomMargin = bottomMargin;
        }
    }
}
