using UnityEngine;

namespace DanielLochner.Assets
{
    /// <summary>
    /// Restricts the range of a decorated numeric property (or properties in the case of a decorated array or list) to a specified minimum and/or maximum value. 
    /// Drawn in the Inspector as a field that cannot be assigned values outside the given range.
    /// </summary>
    public class MinMaxAttribute : PropertyAttribute
    {
        /// <summary>
        /// The minimum value the decorated numeric property may have.
        /// </summary>
        public float Min
        {
            get;
        }
        
        /// <summary>
        /// The maximum value the decorated numeric property may have.
        /// </summary>
        public float Max
        {
            get;
        }
        
        /// <inheritdoc cref="MinMaxAttribute"/>
        /// <param name="min">The minimum value the decorated numeric property may have.</param>
        /// <param name="max">The maximum value the decorated numeric property may have.</param>
        public MinMaxAttribute(float min, float max)
        {
            Max = max;
            Min = min;
        }
    }
}
