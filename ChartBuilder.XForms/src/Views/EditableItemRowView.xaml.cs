/*
 * Defines a reusable Grid row whose XAML layout is compiled together with the type and whose
 * behaviour is supplied from outside through bindable properties. It exposes five commands
 * (TapCommand, DuplicateCommand, EditNameCommand, RemoveCommand and SyncCommand) plus the
 * ShowDuplicate, ShowEditName and IsEditing flags. Each CLR property wraps its BindableProperty,
 * so values set by bindings and by code live in the same store. The tap handler reads IsEditing
 * and TapCommand together: a tap runs the command only while editing is off, and it passes the
 * row's BindingContext as the command parameter.
 */
using ChartBuilder.XForms.ViewModels;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditableItemRowView : Grid
    
    {
        
        /// <summary>
        /// Command properties default to null, so a row with no command set has no handler for that
        /// action; the tap path allows for this with a null-conditional call.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(System.Windows.Input.ICommand), typeof(EditableItemRowView), default(System.Windows.Input.ICommand));

        /// <summary>
        /// Defaults to true, so this flag is on unless a consumer binds or sets it to false;
        /// ShowEditName follows the same rule.
        /// </summary>
        public static readonly BindableProperty ShowDuplicateProperty =
            BindableProperty.Create(nameof(ShowDuplicate), typeof(bool), typeof(EditableItemRowView), true);
        
        public static readonly BindableProperty DuplicateCommandProperty =
            BindableProperty.Create(nameof(DuplicateCommand), typeof(System.Windows.Input.ICommand), typeof(EditableItemRowView), defaultValue: default(System.Windows.Input.ICommand));

        public static readonly BindableProperty ShowEditNameProperty =
            BindableProperty.Create(nameof(ShowEditName), typeof(bool), typeof(EditableItemRowView), true);
        
        public static readonly BindableProperty EditNameCommandProperty =
            BindableProperty.Create(nameof(EditNameCommand), typeof(System.Windows.Input.ICommand), typeof(EditableItemRowView), defaultValue: default(System.Windows.Input.ICommand));
        
        public static readonly BindableProperty RemoveCommandProperty =
            BindableProperty.Create(nameof(RemoveCommand), typeof(System.Windows.Input.ICommand), typeof(EditableItemRowView), defaultValue: default(System.Windows.Input.ICommand));
        
        public static readonly BindableProperty SyncCommandProperty =
            BindableProperty.Create(nameof(SyncCommand), typeof(System.Windows.Input.ICommand), typeof(EditableItemRowView), defaultValue: default(System.Windows.Input.ICommand));
        
        /// <summary>
        /// Defaults to false, so a newly created row forwards taps until editing is switched on.
        /// </summary>
        public static readonly BindableProperty IsEditingProperty = 
            BindableProperty.Create(nameof(IsEditing), typeof(bool), typeof(EditableItemRowView), defaultValue: default(bool));

        public EditableItemRowView()
        {
            // Builds the child elements from the compiled XAML, so it must run before any named
            // element from the markup is used.
            InitializeComponent();
        }
        
        public System.Windows.Input.ICommand TapCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(TapCommandProperty);
            // The setter skips a value that Equals reports as unchanged, then stores it and raises
            // PropertyChanged under this property's name through the caller-member-name parameter.
            // Xamarin.Forms bindings write through SetValue directly, so this guard runs only for
            // assignments made in code; the other wrappers below follow the same pattern.
            set
            {
                if (Equals(TapCommand, value)) return;
                SetValue(TapCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ShowDuplicate
        {
            get => (bool)GetValue(ShowDuplicateProperty);
            set
            {
                if (ShowDuplicate == value) return;
                SetValue(ShowDuplicateProperty, value);
                OnPropertyChanged();
            }
        }
        
        public System.Windows.Input.ICommand DuplicateCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(DuplicateCommandProperty);
            set
            {
                if (Equals(DuplicateCommand, value)) return;
                SetValue(DuplicateCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ShowEditName
        {
            get => (bool)GetValue(ShowEditNameProperty);
            set
            {
                if (ShowEditName == value) return;
                SetValue(ShowEditNameProperty, value);
                OnPropertyChanged();
            }
        }
        
        public System.Windows.Input.ICommand EditNameCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(EditNameCommandProperty);
            set
            {
                if (Equals(EditNameCommand, value)) return;
                SetValue(EditNameCommandProperty, value);
                OnPropertyChanged();
            }
        }
        
        public System.Windows.Input.ICommand RemoveCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(RemoveCommandProperty);
            set
            {
                if (Equals(RemoveCommand, value)) return;
                SetValue(RemoveCommandProperty, value);
                OnPropertyChanged();
            }
        }
        
        public System.Windows.Input.ICommand SyncCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(SyncCommandProperty);
            set
            {
                if (Equals(SyncCommand, value)) return;
                SetValue(SyncCommandProperty, value);
                OnPropertyChanged();
            }
        }
        
        public bool IsEditing
        {
            get => (bool)GetValue(IsEditingProperty);
            set
            {
                if (IsEditing == value) return;
                SetValue(IsEditingProperty, value);
                OnPropertyChanged();
            }
        }
        
        private void Row_Tapped(object sender, EventArgs e)
        {
            // While IsEditing is true the tap is ignored; otherwise TapCommand, if set, receives
            // whatever object the row is currently bound to as its parameter.
            if (!IsEditing)
            {
                TapCommand?.Execute(BindingContext);
            }
        }
    }
}
