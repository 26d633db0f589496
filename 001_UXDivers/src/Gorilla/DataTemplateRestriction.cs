/*
 * Defines the empty abstract base shared by the DataTemplate restriction kinds, so
 * FormsFacts.GetRestriction can return any kind through one type.
 */
using System.Collections.Generic;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Base class used for Data Template restrictions.
    /// </summary>
    /// <remarks>
    /// Data Template restrictions are used by Gorilla to infer what data type is
    /// expected inside a DataTemplate property defined on a known type.
    /// This is used to help discover a data type for properties with expected type
    /// being object, so that the user can see about which kinds of objects he can provide.
    /// 
    /// In general, Gorilla can infer the data type automatically on properties that
    /// have a specific type. For instance, it can infer that ListView.ItemSoruce
    /// must contain an IList, or that an Image has the Source as ImageSource.
    /// For properties defined with a type object, it cannot infer the type by default,
    /// and therefore must make the user define a sample data type explicitly.
    /// 
    /// However, there are cases where object is used to allow some flexibiltiy for
    /// either a type T or a type of collection of Ts, but Gorilla should be able
    /// to infer at least that a DataTemplate of ItemsView&lt;T&gt; is expected, so that
    /// the user can configure how the items in the collection would look like.
    /// 
    /// This base class allows extension of the kind of restrictions to be used
    /// so Gorilla developer may provide more sophisticated options in the future.
    /// </remarks>
    public abstract class DataTemplateRestriction
    {
        /// <summary>
        /// Protected, so only derived restriction classes can be created. The base carries no
        /// state, so callers must check the concrete type to read anything useful, because each
        /// derived class declares its own ContentRestrictions.
        /// </summary>
        protected DataTemplateRestriction()
        {
        }
    }
}
