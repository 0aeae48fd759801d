/*
 * WPF window code-behind whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace AltaBex
{
    public partial class FormUpdate : Window
    {
        public FormUpdate()
        {
            InitializeComponent();
        }
    }
}
