/*
 * Adds a typed, bindable Value to the base option. The constructor sets it after the base has
 * stored title, image and selection.
 */
using ChartBuilder.XForms.Controls;
using GalaSoft.MvvmLight;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class SelectableOption<T> : SelectableOption, ISelectableOption<T>
    {
        #region Fields

        private T value;

        #endregion

        #region Constructors

        public SelectableOption(T value, string title, string imageResource = null, bool isSelected = false) : base(title, imageResource, isSelected)
            => Value = value;

        #endregion

        #region Properties

        public T Value
        {
            get => value;
            set
            {
                // Static object.Equals handles null on either side and compares boxed value types
                // by value, so assigning an equal value, such as the same enum member, raises no
                // notice.
                if (Equals(this.value, value)) { return; }
                this.value = value;
                RaisePropertyChanged();
            }
        }

        #endregion
    }
}
