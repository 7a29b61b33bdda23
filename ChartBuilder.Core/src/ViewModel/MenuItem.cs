/*
 * Base menu entry with a fixed title and a hidden flag that raises no change notification.
 */
namespace ChartBuilder.Core.ViewModel
{
    public class MenuItem
    {
        public string Title { get; }

        public bool IsHidden { get; set; }

        public MenuItem(string title)
        {
            Title = title;
        }
    }
}
