/*
 * Edits the conditional price tables of a conjoint exercise in a window and writes them back.
 * Create loads tables from an external and a local IConditionalPriceInfo into one PricingTables
 * list, external ones first, and restores each table's expanded state from application settings
 * keyed by its position. The add and remove commands change that list. The save command is enabled
 * only while CanCloseWindowSave accepts every checked table and finds no circular dependency
 * between them. Closing the window records IsDirty and the expander states. FromViewModel then
 * empties both stores and re-adds each table to the store it came from, in list order.
 */
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Application;
using BRASATEC.Data.Conjoint;
using BRASATEC.Windows.Application;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class ConditionalPricingViewModel : ViewModelBase
    {
        /// <summary>
        /// These five fields are set once by Create through the object initializer; the private
        /// constructor leaves them unset.
        /// </summary>
        IAttributeInfo attinfo;
        UniqueLabelManager uniquelabelmanager;
        string exerciselabel;
        string utilityrun;
        bool isreadonly;
        /// <summary>
        /// Joined with the exercise label and utility run in AddTables and SaveExpanders to build
        /// per-table settings keys of the form &lt;exercise&gt;.&lt;run&gt;.&lt;type
        /// name&gt;.ConditionalPricing.PricingTable0.
        /// </summary>
        string SettingsBasePrefix { get { return this.GetType().ToString() + ".ConditionalPricing"; } }

        public ObservableCollection<ConditionalPricingTableViewModel> PricingTables { get; set; }
        public int SelectedIndex { get; set; }
        public ObservableCollection<BindableDynamicDictionary> SelectedTable
        {
            get
            {
                // -1 means nothing is selected; any other value indexes PricingTables directly, so
                // it must stay below the list count.
                if (this.SelectedIndex == -1)
                {
                    return null;
                }

                return this.PricingTables[this.SelectedIndex].ConditionalPriceRows;
            }
        }

        /// <summary>
        /// Raised on every IsDirty assignment, even when the value does not change.
        /// </summary>
        public event EventHandler IsDirtyChanged;
        bool _isdirty = false;
        public bool IsDirty
        {
            get { return _isdirty; }
            internal set { _isdirty = value; this.RaisePropertyChanged("IsDirty"); if (this.IsDirtyChanged != null) { this.IsDirtyChanged(this, EventArgs.Empty); } }
        }

        public string ErrorText { get { return errortext; } set { errortext = value; this.RaisePropertyChanged("ErrorText"); } }
        string errortext = string.Empty;

        private ConditionalPricingViewModel()
        {
            this.AddConditionalPriceTableCommand = new BasicCommand(this.AddConditionalPriceTable, this.CanAddConditionalPriceTable);
            // Adding is always allowed and removing needs a selection. Saving runs the full
            // validation in CanCloseWindowSave each time the command state is queried.
            this.RemovePricingTableCommand = new BasicCommand(this.RemovePricingTable, x => this.SelectedIndex != -1);
            this.CloseWindowSaveCommand = new BasicCommand(this.CloseWindowSave, this.CanCloseWindowSave);
            this.CloseWindowCancelCommand = new BasicCommand(this.CloseWindowCancel);

            this.uniquelabelmanager = new UniqueLabelManager();

            this.PricingTables = new ObservableCollection<ConditionalPricingTableViewModel>();
        }

        public static ConditionalPricingViewModel Create(IConditionalPriceInfo externalcpinfo, IConditionalPriceInfo localcpinfo, IAttributeInfo attinfo, string exerciselabel, string utilityrun, bool isreadonly)
        {
            ConditionalPricingViewModel vm = new ConditionalPricingViewModel()
            {
                exerciselabel = exerciselabel,
                utilityrun = utilityrun,
                isreadonly = isreadonly,
                attinfo = attinfo
            };

            // External tables are loaded first, so they take the lower list positions and expander
            // settings keys. The ExternalReadOnly flag set in AddTables is what FromViewModel uses
            // to send each table back to its store.
            vm.AddTables(externalcpinfo, true);
            vm.AddTables(localcpinfo, false);

            return vm;
        }

        /// <summary>
        /// Reads each table from cpinfo through GetTable's ref parameters, wraps it in a
        /// ConditionalPricingTableViewModel and appends it to PricingTables; a null cpinfo adds
        /// nothing.
        /// </summary>
        void AddTables(IConditionalPriceInfo cpinfo, bool externalreadonly)
        {
            if (cpinfo == null)
            {
                return;
            }

            for (int i = 0; i < cpinfo.TableCount; i++)
            {
                int priceattridx = -1;
                int[] participatingattidxs = null;
                int[][] tuples = null;
                double[] values = null;
                string[] labels = null;
                cpinfo.GetTable(i, ref priceattridx, ref participatingattidxs, ref tuples, ref values, ref labels);

                ConditionalPricingTableViewModel vm = ConditionalPricingTableViewModel.FromModel(this, attinfo, priceattridx, participatingattidxs, tuples, labels, values, cpinfo.IsTableEnabled(i));
                vm.ExternalReadOnly = externalreadonly;
                // The key uses the table's position in the combined list before it is added, which
                // matches the index SaveExpanders writes. A key that was never saved defaults to
                // TrueString, so the table starts expanded.
                vm.IsExpanded = ApplicationSettingsHelper.Get(exerciselabel + "." + utilityrun + "." + this.SettingsBasePrefix + ".PricingTable" + this.PricingTables.Count, Boolean.TrueString) == Boolean.TrueString;
                // The name is the price attribute label passed through the shared label manager,
                // which RemovePricingTable later hands the name back to.
                vm.PricingTableName = this.uniquelabelmanager.Uniqueify(attinfo.GetAttributeLabel(priceattridx), true);
                vm.UseMissingLevels = cpinfo.IsMissingsIncluded(i);
                // The child's flag is OR-ed in, so a child going clean never clears the parent's
                // flag; only CloseWindowCancel sets IsDirty back to false.
                vm.IsDirtyChanged += (object sender, EventArgs args) => this.IsDirty |= vm.IsDirty;

                this.PricingTables.Add(vm);
            }
        }

        #region AddConditionalPriceTableCommand
        public BasicCommand AddConditionalPriceTableCommand { get; private set; }
        private bool CanAddConditionalPriceTable(object obj)
        {
            return true;
        }
        /// <summary>
        /// The new table is kept only when it comes back dirty from the window opened for it with
        /// parameter as owner. The cast means parameter must be a Window.
        /// </summary>
        private void AddConditionalPriceTable(object parameter)
        {
            ConditionalPricingTableViewModel vm = ConditionalPricingTableViewModel.CreateNew(this, attinfo);
            vm.IsExpanded = true;
            WindowViewLoadService.ShowWindow(vm, true, (Window)parameter);

            if (vm.IsDirty)
            {
                // Name and rows are built after the window returns, from the PriceAttributeIdx the
                // table then holds.
                vm.PricingTableName = this.uniquelabelmanager.Uniqueify(attinfo.GetAttributeLabel(vm.PriceAttributeIdx), true);
                vm.FillPriceRowsFromScratch();
                this.PricingTables.Add(vm);
            }
            this.IsDirty |= vm.IsDirty;

            this.RaisePropertyChanged("PricingTables");
            this.RaisePropertyChanged("ConditionalPriceRows");
        }
        #endregion

        #region RemovePricingTableCommand
        public BasicCommand RemovePricingTableCommand { get; private set; }
        private void RemovePricingTable(object parameter)
        {
            if (this.SelectedIndex == -1)
            {
                // The remove command cannot execute without a selection, so only a direct call
                // gets here.
                throw new System.Exception("No task selected to remove.");
            }

            ConditionalPricingTableViewModel vm = this.PricingTables[this.SelectedIndex];

            if (vm != null)
            {
                MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this conditional price table?", SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // The name goes back to the label manager that issued it in AddTables or
                    // AddConditionalPriceTable.
                    this.uniquelabelmanager.Remove(vm.PricingTableName);
                    this.PricingTables.Remove(vm);
                    this.IsDirty = true;

                    this.RaisePropertyChanged("PricingTables");
                    this.RaisePropertyChanged("ConditionalPriceRows");
                }
            }
        }
        #endregion

        #region CloseWindowSaveCommand
        public BasicCommand CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// Marks IsDirty true whether or not anything changed, so a save is signalled through
        /// IsDirty and IsDirtyChanged; CloseWindowCancel does the opposite and clears it.
        /// </summary>
        private void CloseWindowSave(object parameter)
        {
            this.SaveExpanders();
            this.IsDirty = true;

            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Stops at the first problem, writes it to ErrorText and returns false; unchecked tables
        /// are never inspected. The checks run in order: read-only mode, one checked table per
        /// price attribute, at least one non-blank Value, then the ordering and uniqueness rules
        /// for each block of rows, and finally VerifyNoCircular.
        /// </summary>
        private bool CanCloseWindowSave(object parameter)
        {
            this.ErrorText = string.Empty;

            if (isreadonly)
            {
                this.ErrorText = "Conditional price information is read only.  Changes cannot be saved.";
                return false;
            }

            HashSet<int> allusedpriceatts = new HashSet<int>();
            foreach (ConditionalPricingTableViewModel vm in this.PricingTables)
            {
                // HashSet.Add returns false on a repeat, so the second checked table priced on the
                // same attribute fails here.
                if (vm.IsIncluded && !allusedpriceatts.Add(vm.PriceAttributeIdx))
                {
                    this.ErrorText = "Attribute '" + attinfo.GetAttributeLabel(vm.PriceAttributeIdx) + "' has more than one table checked.  Please check only one table for this attribute.";
                    return false;
                }

                if (vm.IsIncluded)
                {
                    // Fails when no row has a non-empty Value, including a table with no rows at
                    // all.
                    if (vm.ConditionalPriceRows.All(v => !v.ContainsKey("Value") || v["Value"] == null || string.IsNullOrEmpty(v["Value"].ToString())))
                    {
                        this.ErrorText = string.Format("Table '{0}' must contain values if checked.", vm.PricingTableName);
                        return false;
                    }

                    int numlevels = attinfo.GetAttributeLevelLabels(vm.PriceAttributeIdx).Count();

                    // Rows are read in blocks of numlevels, one row per level of the price
                    // attribute; with 3 levels and 9 rows there are 3 blocks. Integer division
                    // leaves any trailing partial block out of these checks.
                    int numchunks = vm.ConditionalPriceRows.Count / numlevels;
                    int numalreadyinspected = 0;
                    int numremoved = 0;
                    for (int i = 0; i < numchunks; i++)
                    {
                        List<BindableDynamicDictionary> rows = vm.ConditionalPriceRows.Skip(numalreadyinspected).Take(numlevels).ToList();

                        // remove non-participating rows, which is to say any row where another column is marked as N/A or 0.  This row will not have any effect on the tableau model in any case,
                        // so don't nag about it or consider it.
                        int rowsignored = 0;
                        // When missing levels are used, every row in the block takes part.
                        if (!vm.UseMissingLevels)
                        {
                            // Walking backwards keeps the remaining indices valid while RemoveAt
                            // shrinks the list.
                            for (int j = rows.Count - 1; j >= 0; j--)
                            {
                                BindableDynamicDictionary vr = rows[j];
                                bool hasNa = false;
                                // Every member is checked, Value and Displayed Text included, so a
                                // row whose Value is "0" is also dropped here.
                                foreach (string membername in vr.GetDynamicMemberNames())
                                {
                                    if (vr[membername] != null)
                                    {
                                        if (vr[membername].ToString() == "N/A" || vr[membername].ToString() == "0")
                                        {
                                            rowsignored++;
                                            hasNa = true;
                                            break;
                                        }
                                    }
                                }

                                // we can rid ourselves of such a row, as we are about to assert that all rows should either be ascending, descending or blank in the Value column
                                if (hasNa)
                                {
                                    rows.RemoveAt(j);
                                }
                            }
                        }

                        if (!this.ValuesDescendingOrAscendingOrBlank(rows.Select(v => (v["Value"] == null) ? "" : v["Value"].ToString())))
                        {
                            // Row numbers in the message leave out rows ignored in earlier blocks.
                            // With 3 levels and one row dropped in the first block, a second block
                            // that drops none reports rows 3-5 (3+1-1 to 3-1+3).
                            this.ErrorText = string.Format("Table '{0}' must have ascending, descending, or all blank values in the Value column for rows {1}-{2}.", vm.PricingTableName, numalreadyinspected + 1 - numremoved, numalreadyinspected - numremoved + (numlevels - rowsignored));
                            return false;
                        }

                        if (rows.Any(v => v["Displayed Text"] != null && v["Displayed Text"].ToString() != ""))
                        {
                            // DisplayedTextUnique is reused on the Value column here: once any
                            // Displayed Text is set, each Value in the block must be distinct and
                            // non-empty.
                            if (!this.DisplayedTextUnique(rows.Select(v => (v["Value"] == null) ? "" : v["Value"].ToString())))
                            {
                                this.ErrorText = string.Format("Table '{0}' must have unique values in the Value column when Displayed Text has been specified for rows {1}-{2}.", vm.PricingTableName, numalreadyinspected + 1 - numremoved, numalreadyinspected - numremoved + numlevels - rowsignored);
                                return false;
                            }
                        }

                        if (rows.Any(v => v["Value"] != null && v["Value"].ToString() != ""))
                        {
                            // Once any Value is set, each Displayed Text in the block must be
                            // distinct and non-empty.
                            if (!this.DisplayedTextUnique(rows.Select(v => (v["Displayed Text"] == null) ? "" : v["Displayed Text"].ToString())))
                            {
                                this.ErrorText = string.Format("Table '{0}' must have unique values in the Displayed Text column when values have been specified for rows {1}-{2}.", vm.PricingTableName, numalreadyinspected + 1 - numremoved, numalreadyinspected - numremoved + numlevels - rowsignored);
                                return false;
                            }
                        }

                        numalreadyinspected += numlevels;
                        numremoved += rowsignored;
                    }
                }
            }

            return this.VerifyNoCircular();
        }

        /// <summary>
        /// Returns true only when no two strings are equal and none is empty; an empty sequence
        /// passes.
        /// </summary>
        bool DisplayedTextUnique(IEnumerable<string> values)
        {
            var distincted = values.Distinct();

            return distincted.Count() == values.Count() && !distincted.Contains(string.Empty);
        }

        /// <summary>
        /// Requires strict order in one direction. "1","2","3" passes the first loop. "3","2","1"
        /// fails it at the second value and then passes the reverse loop. "1","1" fails both. A
        /// blank mixed with numbers fails because TryParse rejects it, while an empty sequence
        /// passes the all-blank check.
        /// </summary>
        bool ValuesDescendingOrAscendingOrBlank(IEnumerable<string> values)
        {
            // special blank value support, all values may be left without a value
            if (values.All(string.IsNullOrEmpty))
            {
                // return true as there was no value, while this may not make sense, it is valid
                return true;
            }

            bool ascending = true;
            double oldvalue = double.MinValue;
            foreach (string value in values)
            {
                double doublevalue;

                // Parsing uses the current culture's number format.
                if (double.TryParse(value, out doublevalue))
                {
                    if (doublevalue > oldvalue)
                    {
                        oldvalue = doublevalue;
                    }
                    else
                    {
                        ascending = false;
                        break;
                    }
                }
                else
                {
                    return false;
                }
            }

            if (ascending)
            {
                return true;
            }
            else
            {
                // attempt to parse reverse order

                ascending = true;
                double oldvalue2 = double.MaxValue;
                foreach (string value in values)
                {
                    double doublevalue;

                    if (!double.TryParse(value, out doublevalue))
                    {
                        return false;
                    }

                    if (doublevalue < oldvalue2)
                    {
                        oldvalue2 = doublevalue;
                    }
                    else
                    {
                        ascending = false;
                        break;
                    }
                }

                return ascending;
            }
        }

        /// <summary>
        /// Starts a fresh path from each checked table, and the first table found in a cycle is
        /// named in the error.
        /// </summary>
        bool VerifyNoCircular()
        {
            for (int i = 0; i < this.PricingTables.Count; i++)
            {
                ConditionalPricingTableViewModel vm = this.PricingTables[i];
                if (vm.IsIncluded)
                {
                    HashSet<int> usedatts = new HashSet<int>();
                    if (!this.VerifyNoCircularRecursive(vm.PriceAttributeIdx, vm, usedatts))
                    {
                        this.ErrorText = string.Format("Circular on '{0}'.", vm.PricingTableName);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds idx to the attributes on the current path and fails if it is already there. For
        /// each participating attribute other than the table's own price attribute, it then
        /// recurses into every checked table priced on that attribute with a copy of the path, so
        /// sibling branches don't see each other's attributes. Example: A prices attribute 1 using
        /// 2 and B prices 2 using 1. From A the path becomes {1}, then {1,2} in B, and B's
        /// participant 1 leads back to A, where adding 1 fails.
        /// </summary>
        bool VerifyNoCircularRecursive(int idx, ConditionalPricingTableViewModel vm, HashSet<int> usedatts)
        {
            if (!usedatts.Add(idx))
            {
                return false;
            }

            foreach (int att in vm.ParticipatingAttributeIndices)
            {
                if (att != idx)
                {
                    if (this.PricingTables.Where(x => x.IsIncluded && x.PriceAttributeIdx == att).Any(x => !this.VerifyNoCircularRecursive(att, x, new HashSet<int>(usedatts))))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #region CloseWindowCancelCommand
        public BasicCommand CloseWindowCancelCommand { get; private set; }
        /// <summary>
        /// Clears IsDirty even if tables were added or removed, but still saves the expander
        /// states.
        /// </summary>
        private void CloseWindowCancel(object parameter)
        {
            this.SaveExpanders();
            this.IsDirty = false;

            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
            }
        }
        #endregion

        /// <summary>
        /// Empties both stores from the last index down, then re-adds each table in list order to
        /// the store its ExternalReadOnly flag picks. Each store counts its own running index, so
        /// the enabled and missing-level flags go to that store's own position. With the list
        /// [external, local, external] they land at external 0, local 0 and external 1.
        /// </summary>
        internal void FromViewModel(IConditionalPriceInfo externalcpinfo, IConditionalPriceInfo localcpinfo)
        {
            if (externalcpinfo != null)
            {
                while (externalcpinfo.TableCount > 0)
                {
                    externalcpinfo.RemoveTable(externalcpinfo.TableCount - 1);
                }
            }

            // first clear out all existing tables
            while (localcpinfo.TableCount > 0)
            {
                localcpinfo.RemoveTable(localcpinfo.TableCount - 1);
            }

            // now add them all back
            int externaltableindex = 0;
            int localtableindex = 0;
            foreach (ConditionalPricingTableViewModel vm in this.PricingTables)
            {
                if (vm.ExternalReadOnly)
                {
                    externalcpinfo.AddTable(vm.PriceAttributeIdx, vm.ParticipatingAttributeIndices, vm.GetTuples(), vm.GetValues(), vm.GetLabels());
                    externalcpinfo.SetTableEnabled(externaltableindex, vm.IsIncluded);
                    externalcpinfo.SetMissingsIncluded(externaltableindex, vm.UseMissingLevels);
                    externaltableindex++;
                }
                else
                {
                    localcpinfo.AddTable(vm.PriceAttributeIdx, vm.ParticipatingAttributeIndices, vm.GetTuples(), vm.GetValues(), vm.GetLabels());
                    localcpinfo.SetTableEnabled(localtableindex, vm.IsIncluded);
                    localcpinfo.SetMissingsIncluded(localtableindex, vm.UseMissingLevels);
                    localtableindex++;
                }
            }
        }

        /// <summary>
        /// Writes each table's expanded state under the key for its current list position, the same
        /// key AddTables reads. After a removal, later tables shift down and take over the lower
        /// keys.
        /// </summary>
        private void SaveExpanders()
        {
            for (int i = 0; i < this.PricingTables.Count; i++)
            {
                ConditionalPricingTableViewModel vm = this.PricingTables[i];

                ApplicationSettingsHelper.AddOrUpdate(exerciselabel + "." + utilityrun + "." + this.SettingsBasePrefix + ".PricingTable" + i, vm.IsExpanded.ToString());
            }
        }
    }
}
