/*
 * Window code-behind that does nothing beyond loading its XAML-defined layout.
 */
using System.Windows;

namespace Zenvavan.TalvaVel.Tools.Setting.Views
{
    public partial class ViewParametersWindow : Window
    {
        public ViewParametersWindow()
        {
            InitializeComponent();
        }
    }
}
