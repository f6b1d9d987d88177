namespace TaichiStatusManager
{
    /// <summary>
    /// DEVMODE's dmDisplayOrientation values.
    /// </summary>
    public enum EOrientation : uint
    {
        DMDO_0 = 0,
        DMDO_90 = 1,
        DMDO_180 = 2,
        DMDO_270 = 3
    }
}
