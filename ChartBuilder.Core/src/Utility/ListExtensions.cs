/*
 * Provides a bounds check that accepts 0 through Count - 1, and a cleanup that calls Cleanup on
 * each view model before emptying the list. The cleanup ignores a null list.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace ChartBuilder.Core.Utility
{
    public static class ListExtensions
    {
        public static bool IsInRangeOf<T>(this int index, List<T> list)
        {
            return index >= 0 && index < list.Count;
        }

        public static void CleanupItemsAndClear<T>(this List<T> viewModelList) where T : ViewModelBase
        {
            if (viewModelList == null)
            {
                return;
            }
            foreach (var viewModel in viewModelList)
            {
                viewModel.Cleanup();
            }
            viewModelList.Clear();
        }
    }
}
