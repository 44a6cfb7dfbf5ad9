/*
 * Holds what the dialogs read of an open project: the labels of its utility runs and its
 * demographic variables. The constructor copies both sequences into lists once, so each later read
 * walks the same items and does not enumerate the caller's sequence again. It builds one
 * DemographicProvider and hands that same instance to the DemographicsViewModel, so both read one
 * list of variables.
 */
using BRASATEC.Data;
using BRASATEC.Windows.Application;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// The open simulator project, as far as the dialogs read it: its utility runs and the
    /// respondents' demographic variables.
    /// </summary>
    class ProjectViewModel : ViewModelBase
    {
        public IEnumerable<string> UtilityRunLabels { get; private set; }
        public DemographicsViewModel DemographicsVM { get; private set; }
        public DemographicProvider DemographicProvider { get; private set; }

        public ProjectViewModel(IEnumerable<string> utilityrunlabels, IEnumerable<DemographicVariable> demographicvariables)
        {
            // ToList enumerates the caller's sequence here; a null sequence throws at
            // construction.
            this.UtilityRunLabels = utilityrunlabels.ToList();
            this.DemographicProvider = new DemographicProvider(demographicvariables);
            this.DemographicsVM = new DemographicsViewModel(this.DemographicProvider);
        }
    }

    /// <summary>
    /// The demographic variables of the project's respondents.
    /// </summary>
    class DemographicProvider
    {
        public IEnumerable<DemographicVariable> DemographicVariables { get; private set; }

        public DemographicProvider(IEnumerable<DemographicVariable> variables)
        {
            this.DemographicVariables = variables.ToList();
        }
    }

    class DemographicsViewModel : ViewModelBase
    {
        private readonly DemographicProvider provider;

        /// <summary>
        /// Any on the stored list, so this is false only for a project with no demographic
        /// variables.
        /// </summary>
        public bool HasVariables { get { return this.provider.DemographicVariables.Any(); } }

        public DemographicsViewModel(DemographicProvider provider)
        {
            this.provider = provider;
        }
    }
}
