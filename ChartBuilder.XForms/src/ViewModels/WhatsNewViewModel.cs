/*
 * Exposes an IsOpen flag for binding that raises PropertyChanged only when its value actually
 * changes. A CloseCommand sets it to false, and setting it to true is left to whatever code or
 * view binds to it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace ChartBuilder.XForms.ViewModels
{
    public class WhatsNewViewModel : ViewModelBase
    {
        public WhatsNewViewModel()
        {
            CloseCommand = new RelayCommand(() => Close());
        }

        public ICommand CloseCommand { get; }

        private bool _isOpen;
        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                if (_isOpen == value) return;
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        private void Close()
        {
            IsOpen = false;
        }
    }
}
