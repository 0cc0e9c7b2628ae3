using Microsoft.Win32;

namespace Zenvavan.Service
{
    public static class Util
    {
        /// <summary>
        /// Revit's internal feet in millimetres.
        /// </summary>
        public static double FootToMm(double feet)
        {
            return feet * 304.8;
        }

        /// <summary>
        /// The chosen file, or null when the dialog is cancelled.
        /// </summary>
        public static string ChooseFileDialog(string ext, string filter, string title)
        {
            var dialog = new OpenFileDialog { DefaultExt = ext, Filter = filter, Title = title };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// The chosen folder, or null when the dialog is cancelled.
        /// </summary>
        public static string ChooseFolderDialog(string title)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = title })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
