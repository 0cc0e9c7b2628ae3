/*
 * Window code-behind; its constructor only builds the window from its XAML markup.
 */
using System.Windows;

namespace Zenvavan.TalvaVel.Tools.Setting.Views
{
    public partial class ProjectParametersWindow : Window
    {
        public ProjectParametersWindow()
        {
            InitializeComponent();
        }
    }
}
