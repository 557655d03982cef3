/*
 * Numbers the calling apps from 1, so the default value 0 names no member.
 */
namespace GalriVel
{
    public enum CallerApps
    {
        ObbeTec = 1,
        PivotalMedicine = 2,
    }
}
