using UnityEngine;

namespace DanielLochner.Assets
{
    /// <summary>
    /// Marks the decorated property as read-only in the Inspector, preventing all modifications.
    /// </summary>
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
