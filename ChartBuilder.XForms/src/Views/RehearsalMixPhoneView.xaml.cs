/*
 * Keeps a two-way bindable IsExpanded flag and copies each change into the bound
 * RehearsalMixViewModel, if one is set. Dispose passes on to the sections view.
 */
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class RehearsalMixPhoneView
  {
    public static readonly BindableProperty IsExpandedProperty =
      BindableProperty.Create(nameof(IsExpanded),
        typeof(bool),
        typeof(RehearsalMixPhoneView),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: IsExpandedPropertyChanged);

    private static void IsExpandedPropertyChanged(BindableObject bindable,
      object oldValue,
      object newValue)
    {
      // Only a RehearsalMixViewModel context gets the value. With any other or a null context, the
      // change stays in the view.
      if (bindable.BindingContext is RehearsalMixViewModel viewModel)
        viewModel.IsExpanded = (bool) newValue;
    }

    public RehearsalMixPhoneView()
    {
      InitializeComponent();
    }

    public void Dispose()
    {
      _rehearsalMixSectionsView.Dispose();
    }

    public bool IsExpanded
    {
      get => (bool) GetValue(IsExpandedProperty);
      set
      {
        // Returning on an equal value skips a redundant SetValue and a duplicate change
        // notification.
        if (IsExpanded == value)
          return;
        SetValue(IsExpandedProperty, value);
        OnPropertyChanged();
      }
    }
  }
}
