using UnityEngine;

namespace DanielLochner.Assets
{
    /// <summary>
    /// Base class for attributes that demonstrate whether the decorated property can be drawn in the Inspector.
    /// </summary>
    public abstract class DrawIfAttributeBase : PropertyAttribute
    {
        /// <summary>
        /// A choice of how multiple conditions are combined.
        /// </summary>
        public enum CombinationChoice
        {
            /// <summary>
            /// Apply an <i>AND</i> relationship between conditions.
            /// </summary>
            And,

            /// <summary>
            /// Apply an <i>OR</i> relationship between conditions.
            /// </summary>
            Or
        }
        
        /// <summary>
        /// A choice of which property behaviour to assume if the decorated property is an array or list.
        /// </summary>
        public enum EnumerablePropertyChoice
        {
            /// <summary>
            /// Assume the property should be treated as a whole (i.e., inspect the entire array or list itself).
            /// </summary>
            Whole,

            /// <summary>
            /// Assume the property should be treated for each of its elements (i.e., inspect individual elements of the array or list).
            /// </summary>
            Any
        }

        /// <summary>
        /// The names of the members whose values will be evaluated.
        /// </summary>
        public string[] Conditions
        {
            get;
        }
        
        /// <summary>
        /// The name of the field or method decorated by this attribute.
        /// </summary>
        public string FieldOrMethod
        {
            get;
        }
        
        /// <summary>
        /// A choice of how multiple conditions are combined.
        /// </summary>
        public CombinationChoice Combination
        {
            get;
            set;
        } = CombinationChoice.And;

        /// <summary>
        /// A choice of which property behaviour to assume if the decorated property is an array or list.
        /// </summary>
        public EnumerablePropertyChoice EnumerableProperty
        {
            get;
            set;
        } = EnumerablePropertyChoice.Whole;
        
        /// <inheritdoc cref="DrawIfAttributeBase"/>
        /// <param name="conditions">A collection of properties and expected values that determines whether <see cref="fieldOrMethod"/> should be drawn in the Inspector.</param>
        /// <param name="fieldOrMethod">The name of the field or method whose drawing will be controlled depending on the evaluated results of <see cref="conditions"/>.</param>
        protected DrawIfAttributeBase(string[] conditions, string fieldOrMethod)
        {
            Conditions = conditions;
            FieldOrMethod = fieldOrMethod;
        }
    }
}
