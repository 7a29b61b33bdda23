/*
 * View-model contract that adds change notifications and a call to save settings.
 */
using System.ComponentModel;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IChartCustomizationsViewModel : IViewModel, INotifyPropertyChanged
    {
        void SaveSettings();
    }
}
