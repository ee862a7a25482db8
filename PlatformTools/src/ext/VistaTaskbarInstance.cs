using System.Runtime.InteropServices;

namespace PlatformTools.ext
{
    public static partial class VistaTaskbar
    {
        /// <summary>
        /// The shell's TaskbarList COM class.
        /// </summary>
        [ComImport, Guid("56FDF344-FD6D-11d0-958A-006097C9A090"), ClassInterface(ClassInterfaceType.None)]
        private class TaskbarInstance
        {
        }
    }
}
