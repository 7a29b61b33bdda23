/*
 * Debounces SearchBar typing so its SearchCommand runs only after input pauses. Setting the
 * attached AttachBehavior property to true adds an instance to the bar's Behaviors, and setting it
 * to false removes one. Once attached, each TextChanged event cancels the pending wait and starts
 * a new 500 ms delay. Only a delay that finishes without being cancelled runs the command.
 */
using ChartBuilder.XForms.Services;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Behaviors
{
    /// <summary>
    /// This was taken directly from Xamarin docs. Used to throttled search calls
    /// without requiring the user to press search.
    ///
    /// Source: https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/behaviors/searchbar-text-changed-behavior
    /// </summary>
    public class SearchBarTextChangedBehavior : Behavior<SearchBar>
    {
        public static readonly BindableProperty AttachBehaviorProperty = BindableProperty.CreateAttached(
            "AttachBehavior",
            typeof(bool),
            typeof(SearchBarTextChangedBehavior),
            false,
            propertyChanged: OnAttachBehaviorChanged);

        /// <summary>
        /// Replaced on every keystroke. The old source is cancelled, so its pending delay never
        /// completes.
        /// </summary>
        CancellationTokenSource throttleCancelTokenSource = new CancellationTokenSource();

        public static bool GetAttachBehavior(BindableObject view)
        {
            return (bool)view.GetValue(AttachBehaviorProperty);
        }

        public static void SetAttachBehavior(BindableObject view, bool value)
        {
            view.SetValue(AttachBehaviorProperty, value);
        }

        static void OnAttachBehaviorChanged(BindableObject view, object oldValue, object newValue)
        {
            var searchBar = view as SearchBar;

            if (searchBar == null)
            {
                return;
            }

            bool attachBehavior = (bool)newValue;

            if (attachBehavior)
            {
                searchBar.Behaviors.Add(new SearchBarTextChangedBehavior());
            }
            else
            {
                // Only the first matching behavior is removed.
                var toRemove = searchBar.Behaviors.FirstOrDefault(b => b is SearchBarTextChangedBehavior);
                if (toRemove != null)
                {
                    searchBar.Behaviors.Remove(toRemove);
                }
            }
        }

        protected override void OnAttachedTo(SearchBar bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += Bindable_TextChanged;
        }

        protected override void OnDetachingFrom(SearchBar bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= Bindable_TextChanged;
        }

        async void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            await DoSearchAsync(e.NewTextValue, (SearchBar)sender);
        }

        async Task DoSearchAsync(string text, SearchBar searchBar)
        {
            // user typed a new character in the search, so we need to cancel the previous one!
            try
            {
                // Interlocked.Exchange swaps in a fresh source atomically and returns the previous
                // one, so that one can be cancelled.
                var cancelSource = Interlocked.Exchange(ref throttleCancelTokenSource, new CancellationTokenSource());

                cancelSource.Cancel();

                // Null or empty text runs the command at once, with no delay and no length check,
                // so clearing the box reaches the command immediately.
                if (string.IsNullOrEmpty(text))
                {
                    searchBar.SearchCommand?.Execute(text);
                    return;
                }

                // The field is read again here, so the delay uses the new source. If a later
                // keystroke cancels it, OnlyOnRanToCompletion skips the continuation and the
                // cancellation exception from the await lands in the catch. Example: typing "abc"
                // quickly starts three delays, and only the last one, holding "abc", lasts the
                // full 500 ms.
                await Task.Delay(System.TimeSpan.FromMilliseconds(500), throttleCancelTokenSource.Token)
                    .ContinueWith(a =>
                    {
                        // Text under 3 characters never searches after the delay: "ab" is dropped,
                        // while "abc" runs.
                        if (text.Length < 3)
                        {
                            return;
                        }

                        // Scheduled on the synchronization context captured when TextChanged
                        // fired, so the command runs there.
                        searchBar.SearchCommand?.Execute(text);
                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (System.OperationCanceledException)
            {
                // Do nothing
            }
            catch (System.Exception ex)
            {
                Core.App.Logger().Error(ex, "Search failed");
            }
        }
    }
}
