// Stand-in for Xamarin.CommunityToolkit's VariableMultiValueConverter: tells whether any, all or none of the bound values is true.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public enum MultiValueConditionType
    {
        Any,
        All,
        None
    }

    /// <summary>
    /// A value counts as true only when it is the bool true.
    /// </summary>
    public class VariableMultiValueConverter : IMultiValueConverter
    {
        public MultiValueConditionType ConditionType { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var trueCount = values?.Count(v => v is bool b && b) ?? 0;
            switch (ConditionType)
            {
                case MultiValueConditionType.Any:
                    return trueCount > 0;
                case MultiValueConditionType.All:
                    return values != null && trueCount == values.Length;
                default:
                    return trueCount == 0;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
