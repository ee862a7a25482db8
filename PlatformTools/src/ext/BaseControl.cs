/*
 * A user control base that paints a light grey-blue background at run time and keeps the default
 * background in the designer.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    public class BaseControl : UserControl
    {
        public BaseControl()
        {
            if (InDesignMode)
                return;

            BackColor = Color.FromArgb(238, 241, 242);
        }

        /// <summary>
        /// LicenseManager is checked too, because DesignMode is still false inside a constructor.
        /// </summary>
        protected bool InDesignMode =>
            DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime;
    }
}
