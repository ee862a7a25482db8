/*
 * Lets a PropertyGrid show chosen properties of an object through converters picked per property.
 * GetProperties lists the object's properties and swaps each one marked with ExtConverterAttribute
 * for a ConvertedProperty. A ConvertedProperty reports the attribute's converter but leaves
 * reading, writing and resetting to the original descriptor. ListStringConvertor is one such
 * converter: it pairs a list of values with display names by position and converts between them
 * both ways.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace PlatformTools
{
    /// <summary>
    /// Gives each property that carries an <see cref="ExtConverterAttribute"/> the converter of
    /// that attribute, so a PropertyGrid shows and edits the property through it.
    /// </summary>
    public class ExtTypeConverter : TypeConverter
    {
        /// <summary>
        /// Returning true tells the grid the object can be expanded, and that is what makes the
        /// grid call GetProperties below.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // The true argument skips the object's custom type descriptor and reads its properties
            // directly; attributes filters them as the grid asked.
            var properties = TypeDescriptor.GetProperties(value, attributes, true).Cast<PropertyDescriptor>().Select(p =>
            {
                var converter = p.Attributes.OfType<ExtConverterAttribute>().FirstOrDefault();
                // Only the first ExtConverterAttribute on a property counts; a property without
                // one is passed through unchanged.
                return converter == null ? p : new ConvertedProperty(p, converter.GetConverter(p, context));
            });
            return new PropertyDescriptorCollection(properties.ToArray());
        }

        private sealed class ConvertedProperty : PropertyDescriptor
        {
            private readonly PropertyDescriptor property;
            private readonly TypeConverter converter;

            /// <summary>
            /// Passing the original to base copies its name and attributes, so the wrapped property
            /// keeps its place and metadata in the grid.
            /// </summary>
            public ConvertedProperty(PropertyDescriptor property, TypeConverter converter)
                : base(property)
            {
                this.property = property;
                this.converter = converter;
            }

            /// <summary>
            /// Converter is the only member that differs from the wrapped descriptor; every other
            /// override forwards to it.
            /// </summary>
            public override TypeConverter Converter { get { return converter; } }
            public override Type ComponentType { get { return property.ComponentType; } }
            public override bool IsReadOnly { get { return property.IsReadOnly; } }
            public override Type PropertyType { get { return property.PropertyType; } }
            public override bool CanResetValue(object component) { return property.CanResetValue(component); }
            public override object GetValue(object component) { return property.GetValue(component); }
            public override void ResetValue(object component) { property.ResetValue(component); }
            public override void SetValue(object component, object value) { property.SetValue(component, value); }
            public override bool ShouldSerializeValue(object component) { return property.ShouldSerializeValue(component); }
        }

        /// <summary>
        /// Offers a fixed list of values, each shown by the name at the same position.
        /// </summary>
        public class ListStringConvertor : TypeConverter
        {
            private readonly object[] values;
            private readonly string[] names;
            private readonly bool exclusive;

            /// <summary>
            /// The arrays are paired by index, so values[i] is shown as names[i]; arrays of
            /// different lengths are rejected here.
            /// </summary>
            public ListStringConvertor(object[] values, string[] names, bool exclusive)
            {
                if (values == null) throw new ArgumentNullException("values");
                if (names == null) throw new ArgumentNullException("names");
                if (values.Length != names.Length) throw new ArgumentException("names");
                this.values = values;
                this.names = names;
                this.exclusive = exclusive;
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            /// <summary>
            /// With exclusive set to true the grid accepts only the listed values; with false the
            /// user may also type other text.
            /// </summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return exclusive;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(values);
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // Take values {1, 2} with names {"One", "Two"}: "Two" becomes 2. A name not in the
                // list, or a value that is not a string, goes to the base conversion. If names
                // repeat, the first match wins.
                var index = Array.IndexOf(names, value as string);
                return index >= 0 ? values[index] : base.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                // Values are matched with Equals, so a boxed 2 finds index 1 and becomes "Two". An
                // unlisted value, or a target type other than string, takes the base path.
                var index = Array.IndexOf(values, value);
                if (destinationType == typeof(string) && index >= 0)
                    return names[index];
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
