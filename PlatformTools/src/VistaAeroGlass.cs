using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PlatformTools
{
    /// <summary>
    /// Desktop Window Manager glass (Windows Vista and later).
    /// </summary>
    public static class VistaAeroGlass
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool enabled);

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        public static bool DwmCompositionEnabled
        {
            get
            {
                bool enabled;
                return DwmIsCompositionEnabled(out enabled) == 0 && enabled;
            }
        }

        /// <summary>
        /// Extends the glass frame into the client area: X and Y are the left and top widths,
        /// Width and Height the right and bottom ones.
        /// </summary>
        public static void DwmExtendFrame(Form form, Rectangle margins)
        {
            var m = new MARGINS
            {
                cxLeftWidth = margins.X,
                cyTopHeight = margins.Y,
                cxRightWidth = margins.Width,
                cyBottomHeight = margins.Height
            };
            DwmExtendFrameIntoClientArea(form.Handle, ref m);
        }
    }
}
