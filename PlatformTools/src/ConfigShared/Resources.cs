/*
 * Gives typed access to two bitmaps embedded under the base name ConfigShared.Resources.
 */
using System.Drawing;
using System.Resources;

namespace ConfigShared
{
    /// <summary>
    /// Shared images of the product, kept in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The base name must match the name of the embedded .resources in this assembly, or the
        /// lookups throw.
        /// </summary>
        private static readonly ResourceManager resourceManager =
            new ResourceManager("ConfigShared.Resources", typeof(Resources).Assembly);

        internal static Bitmap logo
        {
            get { return (Bitmap)resourceManager.GetObject("logo"); }
        }

        internal static Bitmap logo_blink
        {
            get { return (Bitmap)resourceManager.GetObject("logo_blink"); }
        }
    }
}
