namespace PlatformTools.Protection
{
    /// <summary>
    /// Вид лицензии.
    /// </summary>
    public enum BelriniaLicenseType
    {
        Demo,
        ByDeviceType,
        Universal
    }
}
