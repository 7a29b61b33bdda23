/*
 * Holds the ordered list of service times and coordinates the edits made on the details page.
 * Selecting or adding an entry records which one is being edited in _selectedIndex (null for a new
 * one) and navigates to the details page. The details page replies through the messenger, and
 * HandleModelUpdatedMessage applies the change at that index, re-sorts by start time where needed
 * and clears the index. It then broadcasts the whole list as an Update of
 * IEnumerable<ServiceTime>. The list is loaded from the navigation context cache on the first
 * initialization, and an empty list opens the add flow automatically. The messenger registration
 * made in the constructor is undone in Dispose.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Navigation;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TimeSpan = System.TimeSpan;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// Class ServiceTimesViewModel.
    /// Implements the <see cref="FormsViewModel" />
    /// Implements the <see cref="IServiceTimesViewModel" />
    /// </summary>
    /// <seealso cref="FormsViewModel" />
    /// <seealso cref="IServiceTimesViewModel" />
    public class ServiceTimesViewModel : FormsViewModel, IServiceTimesViewModel
    {
        #region Fields

        /// <summary>
        /// Backing field for the private _selectedIndex property; null means no existing entry is
        /// being edited.
        /// </summary>
        private int? __selectedIndex;
        private ObservableCollection<ServiceTime> _times;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceTimesViewModel"/> class.
        /// </summary>
        public ServiceTimesViewModel()
        {
            BackCommand = new RelayCommand(async () => await NavigateBackAsync());
            SelectServiceTimeCommand = new RelayCommand<ServiceTime>(async (t) => await ServiceTimeSelectedAsync(t));
            AddServiceTimeCommand = new RelayCommand(async () => await AddServiceTimeAsync());

            Core.App.Messenger.Register<ModelUpdatedMessage<ServiceTime>>(this, HandleModelUpdatedMessage);
        }

        #endregion

        #region IServiceTimesViewModel

        #region Properties

        public ICommand BackCommand { get; }

        public ICommand SelectServiceTimeCommand { get; }

        public ICommand AddServiceTimeCommand { get; }

        public ObservableCollection<ServiceTime> Times
        {
            get => _times;
            set
            {
                if (Equals(_times, value)) return;
                _times = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #endregion

        #region FormsViewModel

        #region Methods

        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            await base.InitializeAsync(args);
            // The Times == null check means the list loads only once. Later InitializeAsync calls,
            // such as when returning from the details page, keep the edited list instead of
            // reloading it from the cache.
            if (args != null && args.ContainsKey("NavigationCacheContextID") && Times == null)
            {
                var navContextID = args["NavigationCacheContextID"];
                var times = NavigationContextCache.GetItem<IEnumerable<ServiceTime>>(navContextID);

                // Copying into a new ObservableCollection means adding or removing items here
                // leaves the cached sequence itself unchanged.
                Times = new ObservableCollection<ServiceTime>(times);

                // An empty list immediately opens the add flow after a 250-millisecond pause.
                if (!Times.Any())
                {
                    await Task.Delay(250);
                    await AddServiceTimeAsync();
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Removes the same handler registered in the constructor, so this instance stops
            // receiving ServiceTime messages after disposal.
            Core.App.Messenger.Unregister<ModelUpdatedMessage<ServiceTime>>(this, HandleModelUpdatedMessage);
        }

        #endregion

        #endregion

        #region Private methods

        private async Task ServiceTimeSelectedAsync(ServiceTime serviceTime)
        {
            // IndexOf returns the first equal entry. The index is stored so that the reply from
            // the details page, which carries no index, can be applied to this entry.
            _selectedIndex = Times.IndexOf(serviceTime);
            // Delete is offered only when at least two entries exist, so the last remaining time
            // cannot be deleted from the details page.
            var canDelete = Times.Skip(1).Any();

            var args = new ServiceTimeDetailsPageNavigationArgs(
                serviceTime.StartTime, serviceTime.EndTime, true, canDelete).ToNavigationArgs();
            await FormsApp.Navigation.NavigateToAsync("serviceTimeDetails", args, true);
        }

        private async Task AddServiceTimeAsync()
        {
            _selectedIndex = null;
            var args = new ServiceTimeDetailsPageNavigationArgs(
                new TimeSpan(10, 0, 0), new TimeSpan(12, 0, 0), false, false).ToNavigationArgs();
            await FormsApp.Navigation.NavigateToAsync("serviceTimeDetails", args, true);
        }

        /// <summary>
        /// Private property over __selectedIndex; each change raises PropertyChanged under its own
        /// name.
        /// </summary>
        private int? _selectedIndex
        {
            get => __selectedIndex;
            set
            {
                if (__selectedIndex == value) return;
                __selectedIndex = value;
                RaisePropertyChanged();
            }
        }

        private void HandleModelUpdatedMessage(ModelUpdatedMessage<ServiceTime> message)
        {
            // Create, Update and Delete each have a handler; any other action changes nothing but
            // still triggers the broadcast below.
            switch (message.Action)
            {
                case ModelUpdateAction.Create:
                    ServiceTimeAdded(message.Model);
                    break;
                case ModelUpdateAction.Update:
                    ServiceTimeUpdated(message.Model);
                    break;
                case ModelUpdateAction.Delete:
                    ServiceTimeDeleted();
                    break;
            }

            // This runs after every message. Its type is a different closed generic from the one
            // registered here, so sending it does not re-enter this handler.
            Core.App.Messenger.Send(new ModelUpdatedMessage<IEnumerable<ServiceTime>>(Times, ModelUpdateAction.Update));
        }

        private void ServiceTimeAdded(ServiceTime addedTime)
        {
            // When Times is null, nothing was loaded and the added time is dropped. For example,
            // 09:00 and 18:00 plus an added 12:00 become 09:00, 12:00, 18:00.
            var times = Times?.ToList();
            if (times != null)
            {
                times.Add(addedTime);
                // The collection is replaced rather than inserted into, so bindings see a change
                // to Times rather than item events.
                Times = new ObservableCollection<ServiceTime>(times.OrderBy(t => t.StartTime));
            }
        }

        private void ServiceTimeUpdated(ServiceTime updatedTime)
        {
            // No selected index means the details page was opened through AddServiceTimeAsync, so
            // the Update is handled as an add.
            if (!_selectedIndex.HasValue)
            {
                ServiceTimeAdded(updatedTime);
                return;
            }

            Times[_selectedIndex.Value] = updatedTime;
            // Re-sorting after the replacement can move the entry. For example, changing 09:00 at
            // index 0 of [09:00, 12:00] to 19:00 gives [12:00, 19:00].
            Times = new ObservableCollection<ServiceTime>(Times.OrderBy(t => t.StartTime));
            _selectedIndex = null;
        }

        private void ServiceTimeDeleted()
        {
            // The entry is removed in place without re-sorting, because removing an item keeps the
            // remaining entries in order.
            Times.RemoveAt(_selectedIndex.Value);
            _selectedIndex = null;
        }

        #endregion
    }
}
