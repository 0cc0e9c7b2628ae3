using System.Windows;
using System.Windows.Controls;

namespace Zenvavan.TalvaVel.Tools.Setting.Views
{
    /// <summary>
    /// Renames a floor: the new name reaches the Level only on OK.
    /// </summary>
    public partial class RenameFloorWindow : Window
    {
        public RenameFloorWindow()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            NameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            DialogResult = true;
        }
    }
}
