using UnityEngine;

namespace DanielLochner.Assets
{
    /// <summary>
    /// Indents the property decorated by this attribute in the Inspector by the specified number of levels.
    /// <para>
    /// Useful for giving properties in the Inspector the appearance of being related.
    /// </para>
    /// </summary>
    public class IndentAttribute : PropertyAttribute
    {
        /// <summary>
        /// The number of levels to indent the decorated property in the Inspector by.
        /// </summary>
        public int NumLevels
        {
            get;
            set;
        }
        
        /// <inheritdoc cref="IndentAttribute"/>
        /// <param name="numLevels">The number of levels to indent the decorated property in the Inspector by.</param>
        public IndentAttribute(int numLevels = 1)
        {
            NumLevels = numLevels;
        }
    }
}
