namespace DanielLochner.Assets
{
    /// <summary>
    /// Prevents the property decorated by this attribute from being drawn in the Inspector.
    /// </summary>
    public class DontDrawIfAttribute : DrawIfAttributeBase
    {
        /// <summary>
        /// Prevents the specified <paramref name="fieldOrMethod"/> from being drawn in the Inspector depending on the worst result (i.e., not draw) from evaluating <paramref name="conditions"/>.
        /// </summary>
        /// <param name="conditions">A collection of properties and expected values that determines whether <see cref="fieldOrMethod"/> should be drawn in the Inspector.</param>
        /// <param name="fieldOrMethod">The name of the field or method whose drawing will be prevented depending on the evaluated results of <see cref="conditions"/>.</param>
        public DontDrawIfAttribute(string[] conditions, string fieldOrMethod) : base(conditions, fieldOrMethod)
        {
        }
    }
}
