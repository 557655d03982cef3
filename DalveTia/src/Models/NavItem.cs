/*
 * Holds one navigation entry's title and icon id, both given to the constructor.
 */
namespace DalveTia.Models
{
    public class NavItem
    {
        public string mTitle;
        public int mIcon;

        public NavItem(string title, int icon)
        {
            mTitle = title;
            mIcon = icon;
        }

      
    }
}
