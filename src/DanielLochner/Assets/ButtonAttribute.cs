using UnityEngine;

namespace DanielLochner.Assets
{   
    /// <summary>
    /// Generates a button in the Inspector that can be clicked to trigger the function it is attached to.
    /// Supports private methods, static methods, and asynchronous methods.
    /// </summary>
    public class ButtonAttribute : PropertyAttribute
    {
    }
}
