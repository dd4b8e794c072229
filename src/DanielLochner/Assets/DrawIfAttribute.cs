namespace DanielLochner.Assets
{
    /// <summary>
    /// Controls whether the property decorated by this attribute can be drawn in the Inspector.
    /// </summary>
    public class DrawIfAttribute : DrawIfAttributeBase
    {
        /// <summary>
        /// Controls whether the specifed <paramref name="fieldOrMethod"/> can be drawn in the Inspector depending on the worst result (i.e., not draw) from evaluating the <paramref name="conditions"/>.
        /// </summary>
        /// <param name="conditions">A collection of properties and expected values that determines whether <see cref="fieldOrMethod"/> can be drawn in the Inspector.</param>
        /// <param name="fieldOrMethod">The name of the field or method whose drawing can be prevented depending on the evaluated results of <see cref="conditions"/>.</param>
        public DrawIfAttribute(string[] conditions, string fieldOrMethod) : base(conditions, fieldOrMethod)
        {
        }
    }
}
