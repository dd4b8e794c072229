namespace DanielLochner.Assets
{
    /// <summary>
    /// Validates the visibility of this property depending on whether one or more other properties (<i>i.e.</i>, <see cref="Flags"/>) hold the provided <see langword="enum"/> value.
    /// <para>
    /// Useful for showing/hiding properties based on whether one or more supported properties (<i>i.e.</i>, <see langword="enum"/>, <see langword="enum"/> flags, <see cref="int"/>, and so on) has a specific value.
    /// </para>
    /// </summary>
    public class HasFlagAttribute : DrawIfAttributeBase
    {
        /// <inheritdoc cref="HasFlagAttribute"/>
        /// <param name="flags">The property to evaluate the value of (<i>i.e.</i>, the flag to be held).</param>
        public HasFlagAttribute(string flags) : base(new[] { flags }, string.Empty)
        {
        }
    }
}
