/*
 * Extends the list view's item generator so that it keeps every item it creates and can report the
 * sum of their widths.
 */
using System.Collections.Generic;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class ItemGeneratorEx : ItemGenerator
    {
        public SfListView _listView;
        public List<ListViewItem> Items { get; set; }
        public ItemGeneratorEx(SfListView listView) : base(listView)
        {
            this._listView = listView;
            Items = new List<ListViewItem>();
        }

        protected override ListViewItem OnCreateListViewItem(int itemIndex, ItemType type, object data = null)
        {
            var item =  base.OnCreateListViewItem(itemIndex, type, data);
            // Each created item is appended in creation order, and this class never clears the
            // list.
            Items.Add(item);
            return item;
        }

        public double TotalItemWidth => ResolveItemWidth();

        /// <summary>
        /// Sums the Width of every tracked item on each read, so items 100 and 80 wide give 180.
        /// </summary>
        private double ResolveItemWidth()
        {
            double width = 0;
            foreach (var item in Items)
            {
                width += item.Width;
            }
            return width;
        }
    }
}
