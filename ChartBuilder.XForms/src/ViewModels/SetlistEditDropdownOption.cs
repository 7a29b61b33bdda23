/*
 * Selectable dropdown option that carries a setlist edit action, raising a property-changed
 * notification only when a different action is assigned.
 */
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using System;

namespace ChartBuilder.XForms.ViewModels
{
    public class SetlistEditDropdownOption : SelectableOption
    {
        public SetlistEditAction Action
        {
            get => action;
            set
            {
                if (action == value) return;
                action = value;
                RaisePropertyChanged(nameof(Action));
            }
        }
        /// <summary>
        /// Backing field, which starts at the enum's default value until set.
        /// </summary>
        private SetlistEditAction action;

    }
}
