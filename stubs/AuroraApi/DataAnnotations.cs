// Stands in for the PropertyTools.DataAnnotations attributes, which NuGet does not serve here:
// only the two that CASConfig uses, holding their text for a settings page.
using System;

namespace PropertyTools.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; }
    }
}
