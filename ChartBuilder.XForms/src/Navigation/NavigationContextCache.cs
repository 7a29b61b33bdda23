/*
 * Static store that holds at most one object at a time, under a new GUID string key. AddItem
 * clears any earlier item before storing, so only the latest key resolves. GetItem returns null
 * for an unknown key or for an item that is not a T.
 */
using System;
using System.Collections.Generic;
namespace ChartBuilder.XForms.Navigation
{
    public static class NavigationContextCache 
    {
        static Dictionary<string, object> _items;

        static NavigationContextCache()
        {
            _items = new Dictionary<string, object>();
        }

        public static T GetItem<T>(string id) where T : class
        {
            T returnValue = null;

            if (_items.ContainsKey(id))
            {
                returnValue = _items[id] as T;
            }

            return returnValue;
        }

        public static string AddItem(object item)
        {
            _items.Clear();

            string key = Guid.NewGuid().ToString();
            _items.Add(key, item);

            return key;
        }
    }
}
