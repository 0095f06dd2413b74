using System;

namespace Shared.Tools.Globalize
{
    /// <summary>
    /// Names the resource keys of a property's display name, category and description, and the
    /// resource table that holds them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GlobalizedPropertyAttribute : Attribute
    {
        private readonly string name;
        private string category = string.Empty;
        private string description = string.Empty;
        private string table = string.Empty;

        public GlobalizedPropertyAttribute(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }

        public string Category { get { return category; } set { category = value; } }

        public string Description { get { return description; } set { description = value; } }

        public string Table { get { return table; } set { table = value; } }
    }
}
