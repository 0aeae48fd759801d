using System.Windows.Controls;

namespace AltaBex.Controls
{
    /// <summary>
    /// Логика взаимодействия для ComboBoxCustom.xaml
    /// </summary>
    public partial class ComboBoxCustom : UserControl
    {
        /// <summary>
        /// Thin wrapper; the inner ComboBox is reachable only through the PART_ComboBoxCustom
        /// field.
        /// </summary>
        public ComboBoxCustom()
        {
            InitializeComponent();
        }
    }
}
