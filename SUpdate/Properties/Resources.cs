/*
 * Loads the embedded logo.ico stream as a new Icon on every read.
 */
namespace SUpdate.Properties
{
    internal static class Resources
    {
        internal static System.Drawing.Icon logo => new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("logo.ico"));
    }
}
