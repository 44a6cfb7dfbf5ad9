/*
 * A window built from its markup, with a parameterless constructor for WindowViewLoadService.
 */
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    public partial class NettedSharesView : Window
    {
        public NettedSharesView()
        {
            InitializeComponent();
        }
    }
}
