/*
 * The window WindowViewLoadService finds by name for ConditionalPricingTableViewModel, with that
 * view model as DataContext.
 */
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    public partial class ConditionalPricingTableView : Window
    {
        public ConditionalPricingTableView()
        {
            InitializeComponent();
        }
    }
}
