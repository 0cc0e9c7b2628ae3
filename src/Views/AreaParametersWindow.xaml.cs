/*
 * Window code-behind whose constructor only loads the layout defined in XAML.
 */
using System.Windows;

namespace Zenvavan.TalvaVel.Tools.Setting.Views
{
    public partial class AreaParametersWindow : Window
    {
        public AreaParametersWindow()
        {
            InitializeComponent();
        }
    }
}
