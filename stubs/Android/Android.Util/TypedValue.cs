// Stands in for Android.Util.ComplexUnitType (TypedValue's unit kinds).
namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }
}
