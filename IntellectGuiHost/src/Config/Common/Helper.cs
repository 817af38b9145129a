using System.Linq;
using System.Windows.Forms;

namespace IntellectGuiHost.Config.Common
{
    public static class Helper
    {
        /// <summary>
        /// True when some screen holds the point; screen edges count as inside.
        /// </summary>
        public static bool ScreenExist(int x, int y)
        {
            return Screen.AllScreens.Any(screen => screen.Bounds.Left <= x && screen.Bounds.Right >= x && screen.Bounds.Top <= y && screen.Bounds.Bottom >= y);
        }
    }
}
