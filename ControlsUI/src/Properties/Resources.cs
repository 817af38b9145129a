// Stands in for the designer-generated resources of this library: the DeleteRow and EditRow
// images are not in the repository, so both are blank 16x16 placeholders.
namespace ControlsUI.Properties
{
    internal static class Resources
    {
        internal static System.Drawing.Bitmap DeleteRow
        {
            get { return new System.Drawing.Bitmap(16, 16); }
        }

        internal static System.Drawing.Bitmap EditRow
        {
            get { return new System.Drawing.Bitmap(16, 16); }
        }
    }
}
