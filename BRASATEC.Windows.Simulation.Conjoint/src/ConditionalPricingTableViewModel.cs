using BRASATEC.Data.Conjoint;
using BRASATEC.Windows.Application;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// One conditional price table, and the dialog that adds one. The participating attributes are
    /// the price attribute followed by the attributes its price depends on. The rows come in blocks
    /// of one row per level of the price attribute, each block one combination of the other
    /// attributes' levels: a column per participating attribute holds the label of the row's level
    /// ("N/A" where it has none), then come "Value" and "Displayed Text". Each row's tuple holds its
    /// level numbers, one-based, in the order of the participating attributes, 0 for N/A.
    /// </summary>
    class ConditionalPricingTableViewModel : ViewModelBase
    {
        public const string ValueColumn = "Value";
        public const string DisplayedTextColumn = "Displayed Text";
        public const string MissingLevel = "N/A";

        readonly IAttributeInfo attinfo;
        readonly List<int[]> rowtuples = new List<int[]>();

        public ConditionalPricingViewModel Parent { get; private set; }
        public ObservableCollection<BindableDynamicDictionary> ConditionalPriceRows { get; private set; }

        int priceattributeidx = -1;
        public int PriceAttributeIdx { get { return this.priceattributeidx; } set { this.priceattributeidx = value; this.RaisePropertyChanged("PriceAttributeIdx"); } }
        public int[] ParticipatingAttributeIndices { get; private set; }

        /// <summary>
        /// The columns of the rows, in order.
        /// </summary>
        public IEnumerable<string> ColumnNames { get { return this.ParticipatingAttributeIndices.Select(i => this.attinfo.GetAttributeLabel(i)).Concat(new[] { ValueColumn, DisplayedTextColumn }); } }

        bool isincluded;
        public bool IsIncluded { get { return this.isincluded; } set { if (this.isincluded != value) { this.isincluded = value; this.IsDirty = true; } this.RaisePropertyChanged("IsIncluded"); } }

        bool usemissinglevels;
        public bool UseMissingLevels { get { return this.usemissinglevels; } set { if (this.usemissinglevels != value) { this.usemissinglevels = value; this.IsDirty = true; } this.RaisePropertyChanged("UseMissingLevels"); } }

        string pricingtablename = string.Empty;
        public string PricingTableName { get { return this.pricingtablename; } set { this.pricingtablename = value; this.RaisePropertyChanged("PricingTableName"); } }

        bool isexpanded;
        public bool IsExpanded { get { return this.isexpanded; } set { this.isexpanded = value; this.RaisePropertyChanged("IsExpanded"); } }

        /// <summary>
        /// A table of the external source: its rows are shown read only.
        /// </summary>
        public bool ExternalReadOnly { get; set; }

        public event EventHandler IsDirtyChanged;
        bool isdirty;
        public bool IsDirty
        {
            get { return this.isdirty; }
            internal set { this.isdirty = value; this.RaisePropertyChanged("IsDirty"); if (this.IsDirtyChanged != null) { this.IsDirtyChanged(this, EventArgs.Empty); } }
        }

        #region Add-table dialog
        public IEnumerable<string> AttributeLabels { get { return Enumerable.Range(0, this.attinfo.AttributeCount).Select(i => this.attinfo.GetAttributeLabel(i)); } }
        /// <summary>
        /// One entry per attribute, in order: checked when the price depends on it.
        /// </summary>
        public ObservableCollection<CreateExcelSimulatorViewModel.SelectableItem> DependentAttributes { get; private set; }

        string errortext = string.Empty;
        public string ErrorText { get { return this.errortext; } private set { this.errortext = value; this.RaisePropertyChanged("ErrorText"); } }

        public BasicCommand AcceptCommand { get; private set; }
        public BasicCommand CancelCommand { get; private set; }
        #endregion

        ConditionalPricingTableViewModel(ConditionalPricingViewModel parent, IAttributeInfo attinfo)
        {
            this.Parent = parent;
            this.attinfo = attinfo;
            this.ConditionalPriceRows = new ObservableCollection<BindableDynamicDictionary>();
            this.ParticipatingAttributeIndices = new int[0];
            this.AcceptCommand = new BasicCommand(this.Accept, this.CanAccept);
            this.CancelCommand = new BasicCommand(this.Cancel);
        }

        public static ConditionalPricingTableViewModel FromModel(ConditionalPricingViewModel parent, IAttributeInfo attinfo, int priceattridx, int[] participatingattidxs, int[][] tuples, string[] labels, double[] values, bool isincluded)
        {
            ConditionalPricingTableViewModel vm = new ConditionalPricingTableViewModel(parent, attinfo)
            {
                priceattributeidx = priceattridx,
                ParticipatingAttributeIndices = participatingattidxs,
                isincluded = isincluded
            };
            for (int i = 0; i < tuples.Length; i++)
            {
                vm.AddRow(tuples[i], double.IsNaN(values[i]) ? string.Empty : values[i].NoScientificNotation(), labels[i]);
            }
            return vm;
        }

        /// <summary>
        /// A new, included table for the add-table dialog, priced on the first price attribute.
        /// </summary>
        public static ConditionalPricingTableViewModel CreateNew(ConditionalPricingViewModel parent, IAttributeInfo attinfo)
        {
            ConditionalPricingTableViewModel vm = new ConditionalPricingTableViewModel(parent, attinfo) { isincluded = true };
            vm.priceattributeidx = Enumerable.Range(0, attinfo.AttributeCount).Where(i => attinfo.GetAttributeIsPrice(i)).DefaultIfEmpty(-1).First();
            vm.DependentAttributes = new ObservableCollection<CreateExcelSimulatorViewModel.SelectableItem>(vm.AttributeLabels.Select(label => new CreateExcelSimulatorViewModel.SelectableItem(label, null)));
            return vm;
        }

        /// <summary>
        /// Replaces the rows with every combination of the levels of the attributes the price
        /// depends on, N/A included, each with a row per price level and blank value and text.
        /// </summary>
        public void FillPriceRowsFromScratch()
        {
            this.ConditionalPriceRows.Clear();
            this.rowtuples.Clear();

            int priceposition = Array.IndexOf(this.ParticipatingAttributeIndices, this.PriceAttributeIdx);
            IEnumerable<int[]> tuples = new[] { new int[this.ParticipatingAttributeIndices.Length] };
            for (int k = 0; k < this.ParticipatingAttributeIndices.Length; k++)
            {
                if (k == priceposition)
                {
                    continue;
                }
                int position = k;
                int levelcount = this.attinfo.GetAttributeLevelLabels(this.ParticipatingAttributeIndices[k]).Length;
                IEnumerable<int> levels = Enumerable.Range(1, levelcount).Concat(new[] { 0 });
                tuples = tuples.SelectMany(t => levels.Select(level => { int[] next = (int[])t.Clone(); next[position] = level; return next; })).ToList();
            }

            int pricelevels = this.attinfo.GetAttributeLevelLabels(this.PriceAttributeIdx).Length;
            foreach (int[] tuple in tuples)
            {
                for (int level = 1; level <= pricelevels; level++)
                {
                    int[] row = (int[])tuple.Clone();
                    row[priceposition] = level;
                    this.AddRow(row, string.Empty, string.Empty);
                }
            }
        }

        void AddRow(int[] tuple, string value, string label)
        {
            BindableDynamicDictionary row = new BindableDynamicDictionary();
            for (int k = 0; k < tuple.Length; k++)
            {
                int att = this.ParticipatingAttributeIndices[k];
                row[this.attinfo.GetAttributeLabel(att)] = tuple[k] == 0 ? MissingLevel : this.attinfo.GetAttributeLevelLabels(att)[tuple[k] - 1];
            }
            row[ValueColumn] = value;
            row[DisplayedTextColumn] = label ?? string.Empty;
            // Any edit of a row marks the table dirty.
            row.PropertyChanged += (sender, args) => this.IsDirty = true;

            this.ConditionalPriceRows.Add(row);
            this.rowtuples.Add(tuple);
        }

        public int[][] GetTuples()
        {
            return this.rowtuples.ToArray();
        }

        /// <summary>
        /// A blank or non-numeric value gives NaN.
        /// </summary>
        public double[] GetValues()
        {
            return this.ConditionalPriceRows.Select(row =>
            {
                double value;
                return double.TryParse(Convert.ToString(row[ValueColumn]), out value) ? value : double.NaN;
            }).ToArray();
        }

        public string[] GetLabels()
        {
            return this.ConditionalPriceRows.Select(row => Convert.ToString(row[DisplayedTextColumn])).ToArray();
        }

        bool CanAccept(object parameter)
        {
            this.ErrorText = string.Empty;
            if (this.PriceAttributeIdx == -1)
            {
                this.ErrorText = "Choose the price attribute.";
            }
            else if (this.DependentAttributes[this.PriceAttributeIdx].IsChecked)
            {
                this.ErrorText = "The price attribute cannot depend on itself.";
            }
            else if (!this.DependentAttributes.Any(x => x.IsChecked))
            {
                this.ErrorText = "Choose at least one attribute the price depends on.";
            }
            return string.IsNullOrEmpty(this.ErrorText);
        }

        /// <summary>
        /// Takes the chosen attributes and tells the caller, through IsDirty, to add the table.
        /// </summary>
        void Accept(object parameter)
        {
            this.ParticipatingAttributeIndices = new[] { this.PriceAttributeIdx }.Concat(Enumerable.Range(0, this.DependentAttributes.Count).Where(i => this.DependentAttributes[i].IsChecked)).ToArray();
            this.IsDirty = true;

            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }

        void Cancel(object parameter)
        {
            this.IsDirty = false;

            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }
    }
}
