/*
 * Backs the dialog that gathers the options for building an Excel simulator from a project: one
 * utility run, the simulation method, a product limit, segmentation variables and a weighting
 * variable. Utility runs act like radio buttons through SelectableItem's checked event and
 * UtilityRunClicked. Demographic variables are split by data type into segmentation and weighting
 * choices. The create command asks for a file path and closes the window with Success true; cancel
 * closes it with Success false.
 */
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Windows.Application;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Dynamic;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class CreateExcelSimulatorViewModel : ViewModelBase
    {
        /// <summary>
        /// A labelled check item. The handler passed in runs only when IsChecked is set to true,
        /// before the property change is raised, and never on unchecking.
        /// </summary>
        public class SelectableItem : ViewModelBase
        {
            bool ischecked;
            private event EventHandler ischeckedclicked;

            public bool IsChecked { get { return ischecked; } set { ischecked = value; if (ischecked && ischeckedclicked != null) { ischeckedclicked(this, EventArgs.Empty); } this.RaisePropertyChanged("IsChecked"); } }
            public string Label { get; private set; }

            public SelectableItem(string label, EventHandler ischeckedhandler)
            {
                this.Label = label;

                this.ischeckedclicked += ischeckedhandler;
            }
        }

        public bool Success { get; private set; }

        /// <summary>
        /// Lists the description text of each SimulationMethod value.
        /// </summary>
        public IEnumerable<string> SimulationMethods { get { return EnumerationExtensions.GetValues<SimulationMethod>().Select(x => x.ToDescription()); } }
        public SimulationMethod SelectedSimulationMethod { get { return this.simmethod; } set { if (this.simmethod != value) { this.simmethod = value; this.RaisePropertyChanged("SelectedSimulationMethod"); } } }

        public int MaxProducts { get { return maxproducts; } set { if (this.maxproducts != value) { this.maxproducts = value; this.RaisePropertyChanged("MaxProducts"); } } }

        /// <summary>
        /// Shows the segmentation area when either list has something to pick.
        /// </summary>
        public Visibility SegmentationVisible { get { return this.SegmentsVisible == Visibility.Visible || this.WeightsVisible == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility SegmentsVisible { get { return this.SegmentationVariables != null && this.SegmentationVariables.Count() > 0 ? Visibility.Visible : Visibility.Collapsed; } }
        /// <summary>
        /// The weighting list always starts with NoWeightingText, so it offers a real choice only
        /// with more than one entry. Both lists stay null when the project has no demographic
        /// variables.
        /// </summary>
        public Visibility WeightsVisible { get { return this.WeightingVariables != null && this.WeightingVariables.Count() > 1 ? Visibility.Visible : Visibility.Collapsed; } }

        public readonly string NoWeightingText = "No weighting";

        int maxproducts = 6;
        string errortext = string.Empty;

        ProjectViewModel projectvm;
        SimulationMethod simmethod;
        string selectedweightingvariable;

        public string ErrorText { get { return this.errortext; } private set { this.errortext = value; this.RaisePropertyChanged("ErrorText"); } }
        public string SimulatorFileName { get; private set; }

        public CreateExcelSimulatorViewModel(ProjectViewModel projectvm)
        {
            this.CreateCommand = new BasicCommand(this.Create, this.CanCreate);
            this.CancelCommand = new BasicCommand(this.CancelWindow);
            // Starts as false, so closing the window without either command reads as a cancel. Only
            // Create sets it true.
            this.Success = false;

            this.projectvm = projectvm;

            this.UtilityRuns = new ObservableCollection<SelectableItem>();
            // At least one utility run label is needed, because the first item is indexed right
            // after.
            foreach (string label in projectvm.UtilityRunLabels)
            {
                this.UtilityRuns.Add(new SelectableItem(label, this.UtilityRunClicked));
            }
            // Checking it fires UtilityRunClicked, which unchecks the others.
            this.UtilityRuns[0].IsChecked = true;

            if (this.projectvm.DemographicsVM.HasVariables)
            {
                this.SegmentationVariables = new ObservableCollection<SelectableItem>();
                this.WeightingVariables = new ObservableCollection<string>();
                this.WeightingVariables.Add(this.NoWeightingText);
                // Float variables become weighting choices and Integer variables become
                // segmentation choices; other types are left out. Segmentation items get no
                // handler, so any number of them may be checked.
                foreach (BRASATEC.Data.DemographicVariable variable in this.projectvm.DemographicProvider.DemographicVariables)
                {
                    if (variable.VariableType == BRASATEC.Data.VariableDataType.Float)
                    {
                        this.WeightingVariables.Add(variable.Label);
                    }
                    else if (variable.VariableType == BRASATEC.Data.VariableDataType.Integer)
                    {
                        this.SegmentationVariables.Add(new SelectableItem(variable.Label, null));
                    }
                }
                // Starts on NoWeightingText.
                this.SelectedWeightingVariable = this.WeightingVariables.First();
            }
        }

        /// <summary>
        /// Unchecks every other run when one is checked. Setting IsChecked to false does not fire
        /// the handler, so this does not recurse.
        /// </summary>
        void UtilityRunClicked(object sender, EventArgs e)
        {
            foreach (SelectableItem item in this.UtilityRuns)
            {
                if (item != sender)
                {
                    item.IsChecked = false;
                }
            }
        }

        public ObservableCollection<SelectableItem> UtilityRuns { get; set; }
        /// <summary>
        /// First throws if no run is checked; CanCreate keeps the create command disabled in that
        /// case.
        /// </summary>
        public string SelectedUtilityRun { get { return this.UtilityRuns.Where(x => x.IsChecked).First().Label; } }

        public ObservableCollection<SelectableItem> SegmentationVariables { get; set; }
        public IEnumerable<string> SelectedSegmentationVariables
        {
            get
            {
                // Null when the project has no demographic variables, and an empty array is
                // returned then.
                if (this.SegmentationVariables == null)
                {
                    return new string[0];
                }

                return this.SegmentationVariables.Where(x => x.IsChecked).Select(x => x.Label);
            }
        }

        public ObservableCollection<string> WeightingVariables { get; set; }

        #region SelectedWeightingVariable
        public string SelectedWeightingVariable
        {
            get
            {
                return this.selectedweightingvariable;
            }

            set
            {
                if (value != this.selectedweightingvariable)
                {
                    this.selectedweightingvariable = value;
                    this.RaisePropertyChanged("SelectedWeightingVariable");
                }
            }
        }
        #endregion

        #region CreateCommand
        public BasicCommand CreateCommand { get; private set; }

        /// <summary>
        /// Asks for the output path first. If the dialog is cancelled, the method returns with the
        /// window still open and SimulatorFileName unchanged. The Window check comes after the path
        /// is stored, so a non-Window parameter throws with SimulatorFileName already set.
        /// </summary>
        private void Create(object parameter)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Save Simulator";
            dlg.DefaultExt = ".xlsx";
            dlg.Filter = "Excel 2007 and later Workbook (*.xlsx)|*.xlsx";
            dlg.FileName = "Simulator.xlsx";
            if (dlg.ShowDialog() == true)
            {
                this.SimulatorFileName = dlg.FileName;
            }
            else
            {
                return;
            }

            // Window requesting close
            Window window = parameter as Window;
            if (!(parameter is Window))
                throw new System.Exception("Unable to close window.");
            this.Success = true;
            window.Close();
        }

        private bool CanCreate(object parameter)
        {
            // Clears ErrorText and then sets it to any reason found, so the message follows each
            // requery of the command state.
            this.ErrorText = string.Empty;

            if (!this.UtilityRuns.Any(x => x.IsChecked))
            {
                this.ErrorText = "At least one utility run must be selected.";
                return false;
            }

            return string.IsNullOrEmpty(this.ErrorText);
        }
        #endregion
        #region CancelCommand
        public BasicCommand CancelCommand { get; private set; }
        private void CancelWindow(object parameter)
        {
            // Window requesting close
            Window window = parameter as Window;
            if (!(parameter is Window))
                throw new System.Exception("Unable to close window.");
            this.Success = false;
            window.Close();
        }
        #endregion
    }
}
