namespace DalveTia
{
    /// <summary>
    /// The drawer toggle MainScreenActivity keeps a field of; the main screen opens and closes its
    /// drawer itself, so the toggle holds nothing.
    /// </summary>
    public class MyActionBarDrawerToggle
    {
    }
}
