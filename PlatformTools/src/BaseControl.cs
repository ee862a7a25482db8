/*
 * Base user control that sets a fixed background colour, but only at run time.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PlatformTools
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
        /// DesignMode is still false inside constructors, so the LicenseManager check lets the
        /// constructor above detect the designer.
        /// </summary>
        protected bool InDesignMode
        {
            get 
            { return DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }
    }
}
