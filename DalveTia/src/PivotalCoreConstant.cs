namespace DalveTia
{
    /// <summary>The device type ids the service stores for a band and a scale (DBEnums.DeviceType).</summary>
    public static class PivotalCoreConstant
    {
        public const int BAND_DEVICE_TYPE = (int)DBEnums.DeviceType.Band;
        public const int SCALE_DEVICE_TYPE = (int)DBEnums.DeviceType.Scale;
    }
}
