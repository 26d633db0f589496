/*
 * A check the page needs before it is built: either an issue that fails it outright (mustFail),
 * or a piece of XAML whose resource "TestObject" must be of a given type, with optional checks
 * that apply when the object is of a derived type.
 */
namespace UXDivers.Gorilla
{
    public class Precondition
    {
        /// <summary>
        /// When set, the precondition fails with this issue.
        /// </summary>
        public Issue mustFail { get; set; }

        /// <summary>
        /// XAML of a VisualElement holding the resource "TestObject".
        /// </summary>
        public string xaml { get; set; }

        public string fileName { get; set; }

        public string absolutePath { get; set; }

        public TypeCheck typeCheck { get; set; }

        public DerivedTypeCheck[] derivedTypeChecks { get; set; }
    }

    /// <summary>
    /// A type named by its full name and the simple name of its assembly.
    /// </summary>
    public class TypeCheck
    {
        public string assembly { get; set; }

        public string typeName { get; set; }
    }

    /// <summary>
    /// When the test object is of derivedType, its property notEmptyPropertyName must not be null.
    /// </summary>
    public class DerivedTypeCheck
    {
        public TypeCheck derivedType { get; set; }

        public string notEmptyPropertyName { get; set; }
    }
}
