/*
 * Immutable descriptions of what a DataTemplate's content should be: either a fixed expected type
 * or the index of a generic type argument, each optionally with extra per-subtype rules. All
 * values are set in constructors and exposed through get-only properties, so an instance never
 * changes after FormsFacts builds it.
 */
using System;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Adds a property name to a subtype rule. FormsFacts builds it with ViewCell and "View",
    /// pairing the subtype with one of its properties.
    /// </summary>
    public class SubtypeCheckNonEmptyPropertyRestriction
        : SubtypeRestriction
    {
        public SubtypeCheckNonEmptyPropertyRestriction(Type whenIsOfType, string propertyName)
            : base(whenIsOfType)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>
    /// Records only the type, WhenIsOfType, that a rule is keyed to. Subclasses add the rule's
    /// details.
    /// </summary>
    public class SubtypeRestriction
    {
        public SubtypeRestriction(Type whenIsOfType)
        {
            WhenIsOfType = whenIsOfType;
        }

        public Type WhenIsOfType { get; }
    }

    /// <summary>
    /// Data Template restriction specifying expected type of the content of the template, stating
    /// that the target template is expected to include a content with a specific type.
    /// </summary>
    public class DataTemplateSpecificTypeRestriction
        : DataTemplateRestriction
    {
        /// <summary>
        /// Initiailzes a data template restriction specifying expected type of the content of the template
        /// </summary>
        /// <param name="contentExpectedType">If no subclass check is desired, then same as sampleContent</param>
        public DataTemplateSpecificTypeRestriction(Type contentExpectedType)
            : this(contentExpectedType, null)
        {
        }

        /// <summary>
        /// Initiailzes a data template restriction specifying expected type of the content of the template
        /// </summary>
        /// <param name="contentExpectedType">If no subclass check is desired, then same as sampleContent</param>
        public DataTemplateSpecificTypeRestriction(Type contentExpectedType, SubtypeRestriction[] contentRestrictions)
        {
            // ContentRestrictions stays null when built through the single-argument constructor,
            // as for ListView header and footer templates, so readers must handle null as well as
            // an empty array.
            this.ContentExpectedType = contentExpectedType;
            this.ContentRestrictions = contentRestrictions;
        }

        /// <summary>
        /// Gets the type expected to be the content object of the Data Template
        /// </summary>
        public Type ContentExpectedType { get; }

        public SubtypeRestriction[] ContentRestrictions { get; }
    }

    /// <summary>
    /// Data Template restriction specifying expected type of the content of the template by means of a type argument
    /// of a generic class type of the target type or of an owner object.
    /// </summary>
    public sealed class DataTemplateGenericTypeRestriction
        : DataTemplateRestriction
    {
        public DataTemplateGenericTypeRestriction(int parameterIndex)
            : this(parameterIndex, null)
        {
        }

        public DataTemplateGenericTypeRestriction(int parameterIndex, SubtypeRestriction[] contentRestrictions)
        {
            // The index selects one type argument of a generic type. FormsFacts always passes 0,
            // and the single-argument constructor leaves ContentRestrictions null.
            GenericParameterIndex = parameterIndex;
            ContentRestrictions = contentRestrictions;
        }

        /// <summary>
        /// Gets the index of the generic type argument containing the content type of the template.
        /// </summary>
        /// <remarks>
        /// For instance, it is 0 for expecting ItemsView&lt;T&gt; template.
        /// </remarks>
        public int GenericParameterIndex { get; }

        public SubtypeRestriction[] ContentRestrictions { get; }
    }
}
