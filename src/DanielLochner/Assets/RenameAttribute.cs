using UnityEngine;

namespace DanielLochner.Assets
{
    /// <summary>
    /// Renames the field, property, button, or method in the Inspector to the string provided as <paramref name="name"/>.
    /// </summary>
    public class RenameAttribute : PropertyAttribute
    {
        /// <summary>
        /// The name used in the Inspector to represent the decorated field, property, button, or method.
        /// </summary>
        public string NewName
        {
            get;
            private set;
        }
        
        /// <inheritdoc cref="RenameAttribute"/>
        /// <param name="name">The new name of the decorated field, property, button, or method in the Inspector.</param>
        public RenameAttribute(string name)
        {
            NewName = name;    
        }
    }
}
