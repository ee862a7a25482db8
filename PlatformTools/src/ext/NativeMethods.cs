namespace PlatformTools.ext
{
    /// <summary>
    /// The ext controls reach the same Windows API through their own namespace.
    /// </summary>
    internal sealed class NativeMethods : PlatformTools.NativeMethods
    {
    }
}
