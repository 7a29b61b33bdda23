/*
 * Copies any sequence into a new ObservableCollection, keeping its enumeration order; a null
 * sequence throws ArgumentNullException.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ChartBuilder.XForms.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> AsObservableCollection<T>(this IEnumerable<T> list)
        {
            return new ObservableCollection<T>(list);
        }
    }
}
