/*
 * Abstract attribute for properties whose subclasses return a TypeConverter chosen from the
 * property descriptor and a context object.
 */
using System;
using System.ComponentModel;

namespace PlatformTools {
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ExtConverterAttribute : Attribute {
        public abstract TypeConverter GetConverter(PropertyDescriptor property, object context);
    }
}
