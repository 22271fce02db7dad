/*
 * Code-behind for the main window, which only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DynamicBacklighting
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
