using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    public partial class ConditionalPricingView : Window
    {
        public ConditionalPricingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each table has its own columns, so its grid gets them when it is shown: the attribute
        /// levels read only, then the value and the displayed text.
        /// </summary>
        private void PriceRows_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            ConditionalPricingTableViewModel table = grid.DataContext as ConditionalPricingTableViewModel;
            if (table == null || grid.Columns.Count > 0)
                return;
            foreach (string name in table.ColumnNames)
            {
                bool editable = name == ConditionalPricingTableViewModel.ValueColumn || name == ConditionalPricingTableViewModel.DisplayedTextColumn;
                grid.Columns.Add(new DataGridTextColumn { Header = name, IsReadOnly = !editable, Binding = new Binding("[" + name + "]") });
            }
        }
    }
}
