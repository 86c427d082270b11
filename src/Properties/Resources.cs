/*
 * The program's resources, as the resource designer would give them: Logo, the picture on the
 * report's title page, is Properties/Logo.bmp embedded in the assembly. That file is a blank
 * placeholder in place of the product's logo.
 */
namespace LMPWizard.Properties
{
    /// <summary>
    /// A strongly-typed resource class for looking up the embedded resources.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Opens a new stream on the embedded logo image.
        /// </summary>
        internal static System.IO.Stream Logo
        {
            get { return typeof(Resources).Assembly.GetManifestResourceStream("LMPWizard.Properties.Logo.bmp"); }
        }
    }
}
