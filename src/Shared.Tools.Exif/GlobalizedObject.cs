/*
 * Lets PropertyGrid and other TypeDescriptor clients show property names, categories and
 * descriptions taken from resource tables, while values still go through the real properties.
 * GetProperties wraps each default descriptor in a GlobalizedPropertyDescriptor, which resolves
 * its three texts once, in its constructor, from the property's GlobalizedPropertyAttribute. The
 * other ICustomTypeDescriptor members pass straight to TypeDescriptor.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace Shared.Tools.Globalize
{
    /// <summary>
    /// Base class whose public properties show, in a PropertyGrid, the name, category and
    /// description found in the resources named by their GlobalizedPropertyAttribute.
    /// </summary>
    public class GlobalizedObject : ICustomTypeDescriptor
    {
        /// <summary>
        /// Passing true for noCustomTypeDesc makes TypeDescriptor skip this ICustomTypeDescriptor
        /// implementation; otherwise it would call back into these same methods.
        /// </summary>
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }

        public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }

        public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }

        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }

        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }

        public PropertyDescriptor GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }

        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }

        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }

        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }

        /// <summary>
        /// Every property is declared on this object, so it owns each descriptor.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // A new collection and new descriptors are built on every call, so the texts follow
            // the UI culture current at that call.
            PropertyDescriptorCollection globalizedProps = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(this, attributes, true))
            {
                // GetType() is the runtime type, so a subclass in another assembly finds its
                // tables in its own assembly.
                globalizedProps.Add(new GlobalizedPropertyDescriptor(prop, GetType().Assembly));
            }
            return globalizedProps;
        }

        /// <summary>
        /// A null attribute array applies no filter, so every public property is wrapped.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() { return GetProperties(null); }

        /// <summary>
        /// Wraps a property, taking its texts from the resource table of its attribute.
        /// </summary>
        private class GlobalizedPropertyDescriptor : PropertyDescriptor
        {
            private readonly PropertyDescriptor basePropertyDescriptor;
            private readonly string displayName;
            /// <summary>
            /// These texts are fixed once the constructor finishes; the overrides below return them
            /// unchanged.
            /// </summary>
            private readonly string category;
            private readonly string description;

            public GlobalizedPropertyDescriptor(PropertyDescriptor basePropertyDescriptor, System.Reflection.Assembly assembly) : base(basePropertyDescriptor)
            {
                this.basePropertyDescriptor = basePropertyDescriptor;
                displayName = basePropertyDescriptor.DisplayName;
                category = basePropertyDescriptor.Category;
                description = basePropertyDescriptor.Description;
                GlobalizedPropertyAttribute attr = (GlobalizedPropertyAttribute)basePropertyDescriptor.Attributes[typeof(GlobalizedPropertyAttribute)];
                // A property without the attribute, or with an empty Table, keeps the texts of the
                // wrapped descriptor.
                if (attr == null || attr.Table.Length == 0)
                    return;
                // The ResourceManager picks the resource set for CurrentUICulture when GetString
                // is called.
                ResourceManager rm = new ResourceManager(attr.Table, assembly);
                displayName = Lookup(rm, attr.Name, displayName);
                category = Lookup(rm, attr.Category, category);
                description = Lookup(rm, attr.Description, description);
            }

            /// <summary>
            /// Name, category and description are looked up independently, so each can be localized
            /// or left alone.
            /// </summary>
            private static string Lookup(ResourceManager rm, string key, string fallback)
            {
                // An empty key keeps the fallback without querying the table; a key the table
                // lacks makes GetString return null and also keeps the fallback.
                if (key.Length == 0)
                    return fallback;
                string text = rm.GetString(key);
                return text ?? fallback;
            }

            public override string DisplayName { get { return displayName; } }

            public override string Category { get { return category; } }

            public override string Description { get { return description; } }

            /// <summary>
            /// All value handling is forwarded to the wrapped descriptor; only DisplayName,
            /// Category and Description differ from it.
            /// </summary>
            public override bool CanResetValue(object component) { return basePropertyDescriptor.CanResetValue(component); }

            public override Type ComponentType { get { return basePropertyDescriptor.ComponentType; } }

            public override object GetValue(object component) { return basePropertyDescriptor.GetValue(component); }

            public override bool IsReadOnly { get { return basePropertyDescriptor.IsReadOnly; } }

            public override Type PropertyType { get { return basePropertyDescriptor.PropertyType; } }

            public override void ResetValue(object component) { basePropertyDescriptor.ResetValue(component); }

            public override void SetValue(object component, object value) { basePropertyDescriptor.SetValue(component, value); }

            public override bool ShouldSerializeValue(object component) { return basePropertyDescriptor.ShouldSerializeValue(component); }
        }
    }
}
