/*
 * Pairs a MenuItemType identifier with the title shown for it.
 */
namespace GarmeNix.Models
{
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }
    }
}
