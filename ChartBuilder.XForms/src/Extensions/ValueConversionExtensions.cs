/*
 * Converts a XAML value to a target type by trying, in order, a cached TypeConverter, enum
 * parsing, a TypeConverter declared on a Forms type, the FontSize converter, and finally
 * Convert.ChangeType.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Extensions
{
    public static class ValueConversionExtensions
    {
        /// <summary>
        /// Holds one TypeConverter per target type; entries are added only for Forms types that
        /// declare a TypeConverterAttribute.
        /// </summary>
        static Dictionary<Type, TypeConverter> _converter = new Dictionary<Type, TypeConverter>();

        public static object ConvertTo(this object value, Type toType, BindableProperty bindableProperty)
        {
            if (_converter.TryGetValue(toType, out var typeConverter))
            {
                // The converter and enum paths cast the value to string, so they expect string
                // input such as an enum member name.
                var val = typeConverter.ConvertFromInvariantString((string)value);
                return val;
            }

            if (toType.IsEnum)
            {
                var val = Enum.Parse(toType, (string)value);
                return val;
            }

            // For a Forms type that declares a converter, the converter is created by its type
            // name, just as XAML would do for an attribute string.
            if (toType.Namespace.StartsWith("Xamarin.Forms"))
            {
                var attrib = toType.GetTypeInfo().GetCustomAttribute<TypeConverterAttribute>();
                if (attrib?.ConverterTypeName != null)
                {
                    var typeConverterType = Type.GetType(attrib.ConverterTypeName);
                    typeConverter = (TypeConverter)Activator.CreateInstance(typeConverterType);
                    _converter.Add(toType, typeConverter); //we can reuse it each time
                    return typeConverter.ConvertFromInvariantString((string)value);
                }
            }

            // A double FontSize may be given as a named size such as "Large", which ChangeType
            // cannot parse.
            if (bindableProperty != null && toType == typeof(double) && bindableProperty.PropertyName.Equals("FontSize", StringComparison.InvariantCultureIgnoreCase))
            {
                var val = new FontSizeConverter().ConvertFromInvariantString((string)value);
                return val;
            }

            // The fallback uses the invariant culture, so "1.5" parses as 1.5 whatever the device
            // locale.
            var convertedVal = System.Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
            return convertedVal;
        }
    }
}
