// Stands in for the phone's screen and touch: prints the current page as text, numbered, and reads commands from standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ChartBuilder.Host
{
    public class TextScreen
    {
        private class Target
        {
            public VisualElement Element;
            public Action Tap;
            public Action<string> Type;
        }

        private readonly Application _app;
        private readonly Presenter _presenter;
        private readonly List<Target> _targets = new List<Target>();
        private readonly List<string> _lines = new List<string>();
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private int _indent;

        public TextScreen(Application app)
        {
            _app = app;
            _presenter = new Presenter(app);
        }

        // What the phone's status bar shows besides the clock, and whether the page lets it show.
        public static string StatusBar { get; set; } = "";

        public static bool StatusBarVisible { get; set; } = true;

        // Raised when the current tab is tapped again, after its pushed pages are popped.
        public event Action<ShellSection> TabReselected;

        // Shows the screen and carries out commands until `quit` or the end of input.
        public void Run()
        {
            var shown = "";
            while (true)
            {
                _presenter.Present();
                HostPlatform.Loop.Settle();
                var screen = Render();
                if (screen != shown)
                {
                    Console.Write(screen);
                    shown = screen;
                }
                Console.Write("> ");
                var input = Task.Run(Console.ReadLine);
                while (!HostPlatform.Loop.RunUntil(input, TimeSpan.FromMilliseconds(500)))
                {
                    // the app changed the screen by itself: show it again
                    var now = Render();
                    if (now != shown)
                    {
                        Console.Write(Environment.NewLine + now + "> ");
                        shown = now;
                    }
                }
                var line = input.Result;
                if (line == null)
                    Quit();
                if (Console.IsInputRedirected)
                    Console.WriteLine(line);
                try
                {
                    Execute(line.Trim());
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"! {ex.GetType().Name}: {ex.Message}");
                }
            }
        }

        private void Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var command = parts.FirstOrDefault()?.ToLowerInvariant();
            var number = parts.Length > 1 && int.TryParse(parts[1], out var n) ? n : 0;
            var target = number >= 1 && number <= _targets.Count ? _targets[number - 1] : null;
            switch (command)
            {
                case null:
                    break;
                case "tap" when target?.Element?.IsEnabled == false:
                case "type" when target?.Element?.IsEnabled == false:
                    Console.WriteLine("(disabled)");
                    break;
                case "quit":
                    Quit();
                    break;
                case "back":
                    Back();
                    break;
                case "choose":
                    if (!Dialogs.Choose(number))
                        Console.WriteLine("(no such choice)");
                    break;
                case "tap" when target?.Tap != null:
                    target.Tap();
                    break;
                case "type" when target?.Type != null:
                    target.Type(parts.Length > 2 ? parts[2] : "");
                    break;
                default:
                    Console.WriteLine("commands: tap N | type N text | back | choose N | quit");
                    break;
            }
        }

        private void Quit()
        {
            _app.SendSleep();
            HostPlatform.Loop.Settle();
            Environment.Exit(0);
        }

        // The phone's back button: a modal page first, then the navigation stack.
        private void Back()
        {
            var modal = Presenter.ModalStack(_app).LastOrDefault();
            if (modal is PopupPage)
            {
                // as the phone's popup library does: back closes the top popup
                PopupNavigation.Instance.PopAsync();
            }
            else if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    _app.MainPage.Navigation.PopModalAsync();
            }
            else if (_app.MainPage?.SendBackButtonPressed() != true)
            {
                Console.WriteLine("(nothing to go back to)");
            }
        }

        private string Render()
        {
            var page = _presenter.Present();
            _targets.Clear();
            _lines.Clear();
            _indent = 0;
            var modal = Presenter.ModalStack(_app).Any();
            if (StatusBarVisible && StatusBar.Length > 0)
                Line($"({StatusBar})");
            Line($"==== {(string.IsNullOrEmpty(page?.Title) ? page?.GetType().Name : page.Title)}{(modal ? " (modal)" : "")} ====");
            if (!modal && _app.MainPage is Shell shell && page != null && Shell.GetTabBarIsVisible(page))
                Tabs(shell);
            if (page != null)
                Walk(page, false);
            if (page is PopupPage popup)
                Add("(outside the popup)", () => popup.SendBackgroundClick());
            foreach (var item in page?.ToolbarItems ?? Enumerable.Empty<ToolbarItem>())
                Add($"toolbar: {item.Text}", () => ((IMenuItemController)item).Activate());
            var dialog = Dialogs.Current;
            if (dialog != null)
            {
                Line($"---- {dialog.Title} ----");
                if (!string.IsNullOrEmpty(dialog.Message))
                    Line(dialog.Message);
                Line(string.Join("  ", dialog.Choices.Select((c, i) => $"<{i + 1}> {c}")) + "   (choose N)");
            }
            return string.Join(Environment.NewLine, _lines) + Environment.NewLine;
        }

        private void Tabs(Shell shell)
        {
            var item = shell.CurrentItem;
            var sections = item.Items.Where(s => s.IsVisible).ToList();
            if (sections.Count > 1)
                foreach (var section in sections)
                    Add($"tab: {section.Title}{(section == item.CurrentItem ? " *" : "")}", () => TapTab(item, section));
            var contents = item.CurrentItem?.Items.Where(c => c.IsVisible).ToList();
            if (contents?.Count > 1)
                foreach (var content in contents)
                    Add($"top tab: {content.Title}{(content == item.CurrentItem.CurrentItem ? " *" : "")}",
                        () => ((IElementController)item.CurrentItem).SetValueFromRenderer(ShellSection.CurrentItemProperty, content));
        }

        private void TapTab(ShellItem item, ShellSection section)
        {
            if (section == item.CurrentItem)
            {
                if (((IShellSectionController)section).PresentedPage != null)
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await section.Navigation.PopToRootAsync();
                        TabReselected?.Invoke(section);
                    });
            }
            else if (((IShellItemController)item).ProposeSection(section))
            {
                ((IElementController)item).SetValueFromRenderer(ShellItem.CurrentItemProperty, section);
            }
        }

        // Shown, not see-through, and not moved out of its parent (as menus that slide in are).
        private static bool Visible(Element element)
        {
            if (!(element is VisualElement visual))
                return true;
            if (!visual.IsVisible || visual.Opacity == 0)
                return false;
            if ((visual.TranslationX == 0 && visual.TranslationY == 0) || !(visual.Parent is VisualElement parent) || parent.Width <= 0 || parent.Height <= 0)
                return true;
            return new Rectangle(visual.X + visual.TranslationX, visual.Y + visual.TranslationY, visual.Width, visual.Height)
                .IntersectsWith(new Rectangle(0, 0, parent.Width, parent.Height));
        }

        private void Walk(Element element, bool inTappable)
        {
            if (!Visible(element))
                return;
            switch (element)
            {
                case Button button:
                    Add($"[ {button.Text ?? Summary(button)} ]{Disabled(button)}", () => Press(button), button);
                    return;
                case ImageButton imageButton:
                    Add($"[ {Summary(imageButton)} ]{Disabled(imageButton)}", () => Press(imageButton), imageButton);
                    return;
                case InputView input:
                    Input(input);
                    return;
                case Switch toggle:
                    Add($"switch {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle)}", () => toggle.IsToggled = !toggle.IsToggled, toggle);
                    return;
                case CheckBox checkBox:
                    Add($"[{(checkBox.IsChecked ? "x" : " ")}]{Disabled(checkBox)}", () => checkBox.IsChecked = !checkBox.IsChecked, checkBox);
                    return;
                case RadioButton radio:
                    Add($"({(radio.IsChecked ? "o" : " ")}) {radio.Content}{Disabled(radio)}", () => radio.IsChecked = true, radio);
                    return;
                case Picker picker:
                    Add($"{picker.Title}: {picker.SelectedItem} (choose){Disabled(picker)}", async () =>
                        picker.SelectedIndex = picker.Items.IndexOf(await Dialogs.ShowAsync(picker.Title, null, picker.Items.ToArray())), picker);
                    return;
                case DatePicker datePicker:
                    Targets(new Target { Element = datePicker, Type = text => datePicker.Date = DateTime.Parse(text, CultureInfo.InvariantCulture) },
                        $"date {datePicker.Date:yyyy-MM-dd}{Disabled(datePicker)} (type yyyy-mm-dd)");
                    return;
                case TimePicker timePicker:
                    Targets(new Target { Element = timePicker, Type = text => timePicker.Time = TimeSpan.Parse(text, CultureInfo.InvariantCulture) },
                        $"time {timePicker.Time:hh\\:mm}{Disabled(timePicker)} (type hh:mm)");
                    return;
                case Slider slider:
                    Targets(new Target { Element = slider, Type = text => slider.Value = double.Parse(text, CultureInfo.InvariantCulture) },
                        $"slider {slider.Value} ({slider.Minimum}..{slider.Maximum}){Disabled(slider)}, type a value");
                    return;
                case ListView list:
                    List(list);
                    return;
                case ItemsView items:
                    Items(items);
                    return;
                case WebView web:
                    foreach (var (text, link) in HostWebView.Read(web))
                        Add(link == null ? text : $"link: {text}", link == null ? null : () => HostWebView.Open(web, link));
                    return;
            }
            if (element is RefreshView refresh && refresh.IsEnabled)
                Add(refresh.IsRefreshing ? "(refreshing)" : "(pull to refresh)", () => refresh.IsRefreshing = true);
            var tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (tappable)
            {
                var tapped = (View)element;
                foreach (var taps in new[] { 1, 2 }.Where(n => tapped.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.NumberOfTapsRequired == n)))
                    Add((taps == 2 ? "double tap: " : "") + Summary(tapped) + Disabled(tapped), () => Tap(tapped, taps), tapped);
            }
            else if (element is Label label && !inTappable)
            {
                var text = TextOf(label);
                if (!string.IsNullOrWhiteSpace(text))
                    Line(text);
            }
            if (element is Label withSpans && withSpans.FormattedText != null)
                foreach (var span in withSpans.FormattedText.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                    Add($"link: {span.Text}", () => span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(g => g.SendTapped(withSpans)));
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, inTappable || tappable);
            if (element is SwipeView swipe)
                foreach (var swipeItem in SwipeItems(swipe))
                {
                    if (swipeItem is SwipeItem menuItem && menuItem.IsVisible)
                        Add($"swipe: {menuItem.Text}", menuItem.OnInvoked);
                    else if (swipeItem is SwipeItemView itemView && itemView.IsVisible)
                        Add($"swipe: {Summary(itemView)}", () => Tap(itemView));
                }
            if (element is PanCardView.CardsView cards)
                foreach (var (text, step) in new[] { ("swipe: back", -1), ("swipe: next", 1) })
                    if (Swipe(cards, step) is Action swipeCards)
                        Add(text, swipeCards, cards);
        }

        // The items a swipe reveals; a disabled swipe view can't be swiped, as on the phone.
        public static IEnumerable<ISwipeItem> SwipeItems(SwipeView swipe) => !swipe.IsEnabled ? Enumerable.Empty<ISwipeItem>()
            : new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems }.Where(i => i != null).SelectMany(i => i);

        // A finished pan on a carousel moves to the item before or after, where the view lets the user pan that way; else null.
        public static Action Swipe(PanCardView.CardsView cards, int step)
        {
            var count = cards.ItemsSource?.Cast<object>().Count() ?? 0;
            var index = cards.IsCyclical && count > 1 ? (cards.SelectedIndex + step + count) % count : cards.SelectedIndex + step;
            var allowed = cards.IsUserInteractionEnabled && cards.IsPanInteractionEnabled
                && (step > 0 ? cards.IsNextItemPanInteractionEnabled : cards.IsPrevItemPanInteractionEnabled);
            return allowed && index >= 0 && index < count ? () => cards.SelectedIndex = index : (Action)null;
        }

        // As on the phone: a tap fires the view's one-tap recognizers, a double tap its two-tap ones.
        public static void Tap(View view, int taps)
        {
            foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == taps).ToList())
                gesture.SendTapped(view);
        }

        // A tap on a revealed swipe item: as on the phone, its content's tap gestures fire as well as the item.
        public static void Tap(SwipeItemView itemView)
        {
            itemView.OnInvoked();
            if (itemView.Content != null)
                Tap(itemView.Content, 1);
        }

        private void Input(InputView input)
        {
            var placeholder = input is Entry entry ? entry.Placeholder : input is Editor editor ? editor.Placeholder : (input as SearchBar)?.Placeholder;
            var text = input is Entry password && password.IsPassword && !string.IsNullOrEmpty(password.Text) ? new string('*', password.Text.Length) : input.Text;
            Targets(new Target
            {
                Element = input,
                // typing: focus, text, leave the field
                Type = value =>
                {
                    ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    input.Text = value;
                    ((IElementController)input).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                },
                // tapping: the keyboard's return or search key
                Tap = () =>
                {
                    if (input is Entry e) e.SendCompleted();
                    else if (input is Editor ed) ed.SendCompleted();
                    else (input as SearchBar)?.OnSearchButtonPressed();
                }
            }, $"{placeholder}: \"{text}\"{Disabled(input)} (type, tap = return)");
        }

        private void List(ListView list)
        {
            var groups = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var group = 0; group < groups.Count; group++)
                {
                    var items = groups.GetGroup(group);
                    if (items.HeaderContent != null)
                        Cell(items.HeaderContent, null);
                    for (var row = 0; row < items.Count; row++)
                    {
                        int g = group, r = row;
                        Cell(items[row], () => list.NotifyRowTapped(g, r, items[r]));
                    }
                }
            }
            else
            {
                for (var row = 0; row < groups.Count; row++)
                {
                    var r = row;
                    Cell(groups[row], () => list.NotifyRowTapped(r, groups[r]));
                }
            }
        }

        private void Cell(Cell cell, Action tap)
        {
            Presenter.Realize(cell);
            _indent++;
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    if (tap != null)
                        Add(Summary(viewCell.View), tap);
                    Walk(viewCell.View, tap != null);
                    break;
                case TextCell textCell:
                    Add($"{textCell.Text} {textCell.Detail}", tap);
                    break;
                default:
                    Add(cell.ToString(), tap);
                    break;
            }
            foreach (var action in cell.ContextActions)
                Add($"action: {action.Text}", () => ((IMenuItemController)action).Activate());
            _indent--;
        }

        // Items of a CollectionView or CarouselView have no native views here: they are made from the template, as a renderer does.
        private void Items(ItemsView items)
        {
            var old = _itemViews.GetOrCreateValue(items);
            var made = new Dictionary<object, View>();
            var structured = items as StructuredItemsView;
            if (structured != null)
                Extra(items, structured.Header, structured.HeaderTemplate, old, made);
            var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (source.Count == 0)
                Extra(items, items.EmptyView, items.EmptyViewTemplate, old, made);
            // a carousel shows one item at a time
            if (items is CarouselView carousel && carousel.Position >= 0 && carousel.Position < source.Count)
            {
                Line($"({carousel.Position + 1}/{source.Count})");
                source = source.GetRange(carousel.Position, 1);
            }
            _indent++;
            foreach (var item in source)
            {
                if (items is GroupableItemsView grouped && grouped.IsGrouped && item is IEnumerable group)
                {
                    Extra(items, item, grouped.GroupHeaderTemplate, old, made);
                    foreach (var member in group)
                        Item(items, member, old, made);
                }
                else
                {
                    Item(items, item, old, made);
                }
            }
            _indent--;
            if (structured != null)
                Extra(items, structured.Footer, structured.FooterTemplate, old, made);
            foreach (var view in old.Values.Except(made.Values))
                items.RemoveLogicalChild(view);
            old.Clear();
            foreach (var pair in made)
                old[pair.Key] = pair.Value;
        }

        private void Item(ItemsView items, object item, Dictionary<object, View> old, Dictionary<object, View> made)
        {
            var view = ViewFor(items, item, items.ItemTemplate, old, made);
            var selectable = items as SelectableItemsView;
            Action select = null;
            if (selectable?.SelectionMode == SelectionMode.Single)
                select = () => selectable.SelectedItem = item;
            else if (selectable?.SelectionMode == SelectionMode.Multiple)
                select = () => selectable.UpdateSelectedItems(selectable.SelectedItems.Contains(item)
                    ? selectable.SelectedItems.Where(i => i != item).ToList() : selectable.SelectedItems.Append(item).ToList());
            if (view == null)
            {
                Add(item?.ToString(), select);
                return;
            }
            if (select != null)
                Add((selectable.SelectedItem == item || selectable.SelectedItems.Contains(item) ? "* " : "") + Summary(view), select);
            Walk(view, select != null);
        }

        // A header, footer, empty view or group header: a view, a template for the value, or text.
        private void Extra(ItemsView items, object value, DataTemplate template, Dictionary<object, View> old, Dictionary<object, View> made)
        {
            if (value is View view)
                Walk(view, false);
            else if (template != null)
                Walk(ViewFor(items, value, template, old, made), false);
            else if (value != null && !(value is IEnumerable) || value is string)
                Line(value.ToString());
        }

        private View ViewFor(ItemsView items, object item, DataTemplate template, Dictionary<object, View> old, Dictionary<object, View> made)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, items);
            if (template == null)
                return null;
            var key = item ?? template;
            if (made.TryGetValue(key, out var view))
                return view;
            if (!old.TryGetValue(key, out view))
            {
                object content;
                try
                {
                    content = template.CreateContent();
                }
                catch (Exception ex)
                {
                    // as a renderer would crash on it: shown in place of the item
                    Line($"! {ex.GetType().Name}: {ex.Message}");
                    Console.Error.WriteLine(ex);
                    return null;
                }
                view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    return null;
                if (item != null)
                    view.BindingContext = item;
                items.AddLogicalChild(view);
                Presenter.Realize(view);
                view.Layout(new Rectangle(0, 0, HostPlatform.ScreenWidth, view.Measure(HostPlatform.ScreenWidth, double.PositiveInfinity).Request.Height));
            }
            made[key] = view;
            return view;
        }

        private static void Press(IButtonController button)
        {
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        }

        private static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        public static string TextOf(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        // What a tappable thing shows: the texts inside it, else its images, else its kind.
        private static string Summary(Element element)
        {
            var texts = new List<string>();
            var images = new List<string>();
            Collect(element, texts, images);
            var summary = string.Join(" | ", texts.Count > 0 ? texts : images);
            if (summary.Length > 120)
                summary = summary.Substring(0, 117) + "...";
            return summary.Length > 0 ? summary : $"({element.GetType().Name})";
        }

        private static void Collect(Element element, List<string> texts, List<string> images)
        {
            if (!Visible(element))
                return;
            var text = element is Label label ? TextOf(label) : element is Button button ? button.Text : (element as InputView)?.Text;
            if (!string.IsNullOrWhiteSpace(text))
                texts.Add(text.Trim().Replace('\n', ' '));
            var image = ImageName(element.GetType().GetProperties().FirstOrDefault(p => p.Name == "Source")?.GetValue(element));
            if (image != null)
                images.Add(image);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Collect(child, texts, images);
        }

        // The file name of an image: a file, the last part of an address, or the resource a stream is opened from.
        private static string ImageName(object source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.Segments.LastOrDefault();
                case StreamImageSource stream:
                    // the resource name is kept only by the function that opens the stream
                    var opener = stream.Stream?.Target;
                    var name = opener?.GetType().GetFields().Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(opener)).FirstOrDefault(v => !string.IsNullOrEmpty(v));
                    return name == null ? null : string.Join(".", name.Split('.').Reverse().Take(2).Reverse());
                default:
                    return null;
            }
        }

        private void Add(string text, Action tap, VisualElement element = null) => Targets(new Target { Element = element, Tap = tap }, text);

        private void Targets(Target target, string text)
        {
            if (target.Tap == null && target.Type == null)
            {
                Line(text);
                return;
            }
            _targets.Add(target);
            Line($"[{_targets.Count}] {text}");
        }

        private void Line(string text) => _lines.Add(new string(' ', _indent * 2) + text);
    }
}
