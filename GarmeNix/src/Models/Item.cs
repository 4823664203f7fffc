/*
 * A named tree node whose Children start as an empty ObservableCollection, so bound views see
 * later additions.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace GarmeNix.Models
{
    public class Item
    {
        public Item(string name)
        {
            Name = name;
            Children = new ObservableCollection<Item>();
        }
        public string Name { get; set; }
        public IList<Item> Children { get; set; }

    }
}
