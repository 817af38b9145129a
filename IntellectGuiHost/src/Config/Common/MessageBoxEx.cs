using System.Windows;
using System.Windows.Threading;

namespace IntellectGuiHost.Config.Common
{
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows the box on the dispatcher's thread and waits for the answer; with no dispatcher,
        /// or on its thread already, it is shown on the calling thread.
        /// </summary>
        public static MessageBoxResult Show(Dispatcher dispatcher, string text, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxOptions options)
        {
            if (dispatcher != null && !dispatcher.CheckAccess())
                return dispatcher.Invoke(() => Show(null, text, caption, button, icon, options));

            return MessageBox.Show(text, caption, button, icon, MessageBoxResult.None, options);
        }
    }
}
