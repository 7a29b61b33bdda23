using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.ViewModel
{
    public class AccountMenuItem : MenuItem, INotifyPropertyChanged
    {
        private bool _showRecommended;

        public AccountMenuItem(string title, AccountMenuOption option, bool showRecommended = false)
            : base(title)
        {
            Option = option;
            ShowRecommended = showRecommended;
        }

        public AccountMenuOption Option { get; }

        public bool ShowRecommended
        {
            get
            {
                return _showRecommended;
            }
            set
            {
                if (_showRecommended == value)
                {
                    return;
                }

                _showRecommended = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowRecommended)));
            }
        }

        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        public event PropertyChangedEventHandler PropertyChanged;

        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        [DebuggerNonUserCode]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, eventArgs);
            }
        }
    }
}
