/*
 * Plain department record with a numeric ID, a name, and settable branch and selection flags,
 * without change notification.
 */
namespace GarmeNix.Responses
{
    public class Departement
    {
        public long ID
        {
            get;set;
        }
        public string Name
        {
            get;set;
        }
        public bool IsBranch
        {
            get;set;
        }
        public bool IsSelected
        {
            get;set;
        }
    }
}
