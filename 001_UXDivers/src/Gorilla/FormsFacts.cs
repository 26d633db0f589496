/*
 * Caches reflection handles for core Xamarin.Forms types and encodes two hard-coded rules about
 * them: which properties count as images, and which DataTemplate properties expect which content.
 * Both rules compare types and property names for exact equality, so they fire only for the exact
 * Forms types listed, not for their subclasses.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Reflection;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Utility class containing facts about Xamarin.Forms APIs for inter-version customizations.
    /// </summary>
    internal static class FormsFacts
    {
        /// <summary>
        /// Resolved once, when the class is first initialized, and reused by every check below.
        /// </summary>
        internal static readonly Assembly CoreAssembly = typeof(Page).GetTypeInfo().Assembly;
        internal static readonly TypeInfo ElementTypeInfo = typeof(Element).GetTypeInfo();
        internal static readonly TypeInfo VisualElementTypeInfo = typeof(VisualElement).GetTypeInfo();

        /// <summary>
        /// Gets a value indicating if the property has heuristic values from the Forms API
        /// that allow it be assumed to be an image.
        /// </summary>
        internal static bool IsFromsImagePropertyHeuristic(PropertyInfo property)
        {
            var declaringType = property.DeclaringType.GetTypeInfo();
            // Only properties whose declaring type derives from Element are considered. Any other
            // declaring type returns false at once.
            if (ElementTypeInfo.IsAssignableFrom(declaringType)) // Not applicable to shapes
            {
                // The type tests are exact equality, so a property typed as some other ImageSource
                // subclass matches only if its name is BackgroundImage.
                if (property.PropertyType == ImageSourceType || // Has an image source type
                    property.PropertyType == FileImageSourceType || // Has a specific subtype 
                    property.Name == "BackgroundImage" // Has a specific property name
                    )
                    return true;
            }
            return false;
        }

        internal static readonly Type ImageSourceType = typeof(ImageSource);
        internal static readonly Type FileImageSourceType = typeof(FileImageSource);
        internal static readonly Type ListViewType = typeof(ListView);
        internal static readonly Type ItemsViewType = typeof(ItemsView<>);
        internal static readonly Type MultiPageType = typeof(MultiPage<>);
        internal static readonly Type CellType = typeof(Cell);
        internal static readonly Type ViewCellType = typeof(ViewCell);
        internal static readonly Type ViewType = typeof(View);
        internal static readonly Type BindableObjectType = typeof(BindableObject);

        /// <summary>
        /// Gets the heuristic DataTemplate restriction for a especific property on a given type or null if there is none
        /// </summary>
        internal static DataTemplateRestriction GetRestriction(Type type, PropertyInfo property)
        {
            // type must be the open generic definition ItemsView<> itself, since a constructed
            // ItemsView type does not compare equal to it. The restriction points to generic
            // argument 0 as the item type.
            if (type == ItemsViewType && property.Name == "ItemTemplate")
                return new DataTemplateGenericTypeRestriction(0);
            if (type == ListViewType)
            {
                // ListView item and group-header templates are expected to produce a Cell, with an
                // extra rule for ViewCell keyed to its View property.
                if (property.Name == "ItemTemplate" ||
                    property.Name == "GroupHeaderTemplate")
                    return new DataTemplateSpecificTypeRestriction(
                        CellType,
                        new[] { new SubtypeCheckNonEmptyPropertyRestriction(ViewCellType, "View") });

                if (property.Name == "HeaderTemplate" ||
                    property.Name == "FooterTemplate")
                    return new DataTemplateSpecificTypeRestriction(ViewType);
            }
            if (type == MultiPageType && property.Name == "ItemTemplate")
                return new DataTemplateGenericTypeRestriction(0);

            // Null means no heuristic applies to this type and property pair.
            return null;
        }
    }
}
