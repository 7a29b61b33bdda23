/*
 * Exposes a bindable boolean trigger on a content view and forwards each registered value change
 * to an overridable hook, letting subclasses react when bindings flip the trigger.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class LogicTriggerContentView : ContentView
    {
        public bool LogicTrigger
        {
            get => (bool)GetValue(LogicTriggerProperty);
            set
            {
                // Returning early on an identical value avoids a redundant set and notification.
                if (LogicTrigger == value) return;
                SetValue(LogicTriggerProperty,value);
                OnPropertyChanged();
            }
        }

        private static void OnLogicTriggerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is LogicTriggerContentView view)
            {
                view.OnLogicTriggerChanged();
            }
        }
        /// <summary>
        /// Empty here; subclasses override it and read the new value through LogicTrigger.
        /// </summary>
        protected virtual void OnLogicTriggerChanged()
        {

        }

        public static readonly BindableProperty LogicTriggerProperty = BindableProperty.Create(
        propertyName: nameof(LogicTrigger),
        returnType: typeof(bool),
        defaultValue: null,
        declaringType: typeof(LogicTriggerContentView),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: OnLogicTriggerChanged);
    }
}
