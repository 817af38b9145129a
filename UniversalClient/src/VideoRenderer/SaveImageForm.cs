/*
 * Builds a small dialog in code with a path box, a BMP/JPEG selector and a save button. The path
 * starts as the saved archive folder plus a name made from the render's DtInfo time. On save, the
 * form checks that the render has an archive channel with a stream index and sets the extension
 * from the chosen format. It then asks avc_dec to capture the current frame at the render's frame
 * size, and judges success by whether the file exists afterwards.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Universal.Common;
using Universal.Common.Base;
using UniversalClient.Properties;

namespace UniversalClient.VideoRenderer
{
    /// <summary>
    /// Saves the frame the archive render shows to a picture file (avc_dec.CaptureFrameToBitmap).
    /// </summary>
    public class SaveImageForm : Window
    {
        private readonly RenderControl _render;
        private readonly TextBox _fileTextBox = new TextBox { MinWidth = 300, Margin = new Thickness(0, 0, 0, 6) };
        private readonly ComboBox _formatSelector = new ComboBox { Margin = new Thickness(0, 0, 0, 6), SelectedIndex = 0 };

        public SaveImageForm(RenderControl render)
        {
            _render = render;
            Title = "Сохранение кадра";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            _formatSelector.Items.Add("BMP");
            _formatSelector.Items.Add("JPEG");
            _formatSelector.SelectedIndex = 0;
            // The time is written with dots in place of colons, so the name is valid on Windows;
            // the extension is added at save time.
            _fileTextBox.Text = Path.Combine(Settings.Default.SaveArchivePath, $"{render.DtInfo:yyyy.MM.dd HH.mm.ss}");
            var saveButton = new Button { Content = "Сохранить", MinWidth = 90, HorizontalAlignment = HorizontalAlignment.Right };
            saveButton.Click += SaveButton_Click;
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(_fileTextBox);
            panel.Children.Add(_formatSelector);
            panel.Children.Add(saveButton);
            Content = panel;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var channel = _render.ArchChannel;
            if (channel == null || channel.stream_inx < 0)
            {
                App.Show(this, "Нет кадра для сохранения", MessageBoxImage.Warning);
                return;
            }
            // ChangeExtension replaces any extension the user typed: a name ending in .png becomes
            // .jpg when JPEG is chosen.
            var fileName = Path.ChangeExtension(_fileTextBox.Text, _formatSelector.SelectedIndex == 0 ? ".bmp" : ".jpg");
            var size = _render.GetFrameSize(0);
            // The selector index is passed as the format argument, so the order BMP then JPEG in
            // the list has to match what CaptureFrameToBitmap takes.
            avc_dec.CaptureFrameToBitmap((uint)channel.stream_inx, (int)size.Width, (int)size.Height, fileName, _formatSelector.SelectedIndex, 100);
            // The file's presence after the call is the only success test used here.
            if (!File.Exists(fileName))
            {
                App.Show(this, "Не удалось сохранить кадр " + fileName, MessageBoxImage.Error);
                return;
            }
            Close();
        }
    }
}
