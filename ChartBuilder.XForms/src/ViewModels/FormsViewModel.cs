/*
 * Common base of the Forms view models. It carries the state the pages show while work runs
 * (IsBusy with a message and a 0-100 progress), whether the page is active, and whether the device
 * is offline. While the page is shown (RegisterEvents to UnregisterEvents) it follows connectivity
 * changes, raising IsOffline and calling OnConnectivityChanged. It also offers going back, opening
 * web links and the in-app purchase screen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.ViewModel;
using GalaSoft.MvvmLight.Command;
using Xamarin.Essentials;
using App = ChartBuilder.Core.App;

namespace ChartBuilder.XForms.ViewModels
{
    public abstract class FormsViewModel : ChartBuilderViewModelBase, IViewModel
    {
        private bool _isBusy;
        private bool _isActive;
        private int _busyProgress;
        private string _busyMessage;

        protected FormsViewModel()
        {
            NavigateBackCommand = new RelayCommand(async () => await NavigateBackAsync());
            ShowInAppPurchaseCommand = new RelayCommand(ShowInAppPurchase);
        }

        public ICommand NavigateBackCommand { get; }

        public ICommand ShowInAppPurchaseCommand { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public int BusyProgress
        {
            get => _busyProgress;
            set => Set(ref _busyProgress, value);
        }

        public string BusyMessage
        {
            get => _busyMessage;
            set => Set(ref _busyMessage, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (Set(ref _isActive, value))
                {
                    OnIsActiveChanged();
                }
            }
        }

        public bool IsOffline => !App.Connectivity.IsConnected;

        protected IUserNotifier UserNotifier => App.UserNotifier;

        public virtual void RegisterEvents()
        {
            App.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            App.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        public virtual void UnregisterEvents()
        {
            App.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        /// <summary>
        /// Connectivity is not followed while the page is hidden, so IsOffline is raised again on
        /// each initialization.
        /// </summary>
        public virtual Task InitializeAsync(Dictionary<string, string> args)
        {
            RaisePropertyChanged(nameof(IsOffline));
            return Task.CompletedTask;
        }

        public virtual Task ResetAsync() => Task.CompletedTask;

        public virtual void Dispose()
        {
            UnregisterEvents();
        }

        public virtual void OnPageOrientationUpdated()
        {
        }

        protected virtual void OnIsActiveChanged()
        {
        }

        protected virtual void OnConnectivityChanged()
        {
        }

        protected virtual Task NavigateBackAsync() => FormsApp.Navigation.GoBackAsync();

        protected virtual void ShowInAppPurchase() => App.ShowInAppPurchase();

        /// <summary>
        /// Runs the task with IsBusy set, e.g. to show a loading view with the message and the
        /// progress the task sets. Afterwards both are cleared with IsBusy. An exception is logged
        /// rather than passed on, so callers in commands are not torn down; with rethrow it is
        /// passed on to a caller that shows its own error.
        /// </summary>
        protected async Task RunIsBusyTaskAsync(Func<Task> task, string busyMessage = null, bool rethrow = false)
        {
            if (busyMessage != null) BusyMessage = busyMessage;
            IsBusy = true;
            try
            {
                await task();
            }
            catch (Exception ex) when (!rethrow)
            {
                App.Logger(this).Error(ex, "Busy task failed");
            }
            finally
            {
                EndBusy();
            }
        }

        protected void RunIsBusyAction(Action action, string busyMessage = null)
        {
            if (busyMessage != null) BusyMessage = busyMessage;
            IsBusy = true;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                App.Logger(this).Error(ex, "Busy action failed");
            }
            finally
            {
                EndBusy();
            }
        }

        /// <summary>
        /// Opens the link in the system browser; navigation is suspended meanwhile, as the app
        /// goes to the background. Returns whether the browser opened it.
        /// </summary>
        protected async Task<bool> OpenWebLinkAsync(string link)
        {
            if (string.IsNullOrWhiteSpace(link)) return false;

            FormsApp.Navigation.Suspend();
            try
            {
                return await Browser.OpenAsync(link, BrowserLaunchMode.SystemPreferred);
            }
            finally
            {
                FormsApp.Navigation.Resume();
            }
        }

        private void EndBusy()
        {
            IsBusy = false;
            BusyProgress = 0;
            BusyMessage = null;
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsOffline));
            OnConnectivityChanged();
        }
    }
}
