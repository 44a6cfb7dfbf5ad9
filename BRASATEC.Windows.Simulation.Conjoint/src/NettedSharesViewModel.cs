/*
 * Edits named netted shares, where each share is a labeled group of products chosen from a fixed
 * list of option labels. Every share and every product checkbox calls NettedShareChanged when it
 * is edited, and that sets IsDirty unless the isloading flag is on during programmatic setup.
 * ProcessErrors is the single validator behind both the add and save commands, and it fills in
 * ErrorText as it runs. NettedShareVariables turns the current state into a label-to-products
 * dictionary.
 */
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Windows.Application;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Application = BRASATEC.Windows.Application;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class NettedSharesViewModel : ViewModelBase
    {
        /// <summary>
        /// Initializers set Label and Checked, and those setters fire the change callback. This
        /// flag keeps such setup from counting as a user edit.
        /// </summary>
        private bool isloading = false;
        public class NetShareInfoItem
        {
            private bool ischecked;
            public string Label { get; set; }
            /// <summary>
            /// The callback fires on every assignment, even when the value does not change.
            /// </summary>
            public bool Checked { get { return ischecked; } set { ischecked = value; if (checkaction != null) checkaction(); } }
            /// <summary>
            /// Valid is false for products that a saved share names but that are not in the current
            /// product list.
            /// </summary>
            public bool Valid { get; set; }

            private Action checkaction;
            public NetShareInfoItem(Action action)
            {
                checkaction = action;
            }
        }

        public class NetShareInfo
        {
            private string label = String.Empty;
            /// <summary>
            /// In AddNettedShare this setter runs while isloading is false, so adding a share marks
            /// the view model dirty even before the explicit assignment.
            /// </summary>
            public string Label { get { return label; } set { label = value; if (labelchangeaction != null) labelchangeaction(); } }
            public NetShareInfoItem[] Products { get; set; }

            private Action labelchangeaction;
            public NetShareInfo(Action action)
            {
                labelchangeaction = action;
            }
        }
        
        private List<string> lstOptionLabels = new List<string>();

        private readonly bool isreadonly;

        private ObservableCollection<NetShareInfo> colNettedShares = new System.Collections.ObjectModel.ObservableCollection<NetShareInfo>();
        public ObservableCollection<NetShareInfo> NettedShareCollection
        {
            get { return colNettedShares; }
            set { colNettedShares = value; RaisePropertyChanged("NettedShareCollection"); }
        }

        public int SelectedIndex { get; set; }
        /// <summary>
        /// IsDirty is a plain field and raises no notification when it changes.
        /// </summary>
        public bool IsDirty;

        private string errortext = String.Empty;
        public string ErrorText { get { return errortext; } set { errortext = value; RaisePropertyChanged("ErrorText"); } }

        public BasicCommand AddNettedShareCommand { get; private set; }
        /// <summary>
        /// Because this calls ProcessErrors, evaluating whether a share can be added also rewrites
        /// ErrorText.
        /// </summary>
        private bool CanAddNettedShare(object parameter)
        {
            bool canadd = true;
            bool cansave = true;
            ProcessErrors(ref canadd, ref cansave);
            return canadd;
        }
        private void AddNettedShare(object parameter)
        {
            BRASATEC.Application.UniqueLabelManager labmanager = new BRASATEC.Application.UniqueLabelManager();
            labmanager.AddRange(lstOptionLabels, true);
            labmanager.AddRange(colNettedShares.Select(x => x.Label), false);

            // The base label is passed to Uniqueify along with the product labels and existing
            // share labels registered above.
            string newlabel = labmanager.Uniqueify("My Netted Share", true);

            var newShare = new NetShareInfo(new Action(NettedShareChanged))
            {
                Label = newlabel,
            };

            // Each item's Checked = false initializer fires NettedShareChanged, so the flag stops
            // that from marking the view model dirty.
            isloading = true;
            newShare.Products = lstOptionLabels.Select(x => new NetShareInfoItem(new Action(NettedShareChanged)) { Label = x, Checked = false, Valid=true }).ToArray();
            isloading = false;

            colNettedShares.Add(newShare);
            IsDirty = true;
            RaisePropertyChanged("NettedShareCollection");
        }

        private void NettedShareChanged()
        {
            if (!isloading)
                IsDirty = true;
        }

        public BasicCommand RemoveNettedShareCommand { get; private set; }
        private void RemoveNettedShare(object parameter)
        {
            // SelectedIndex is expected to be -1 when nothing is selected, and the command cannot
            // execute then; any other out-of-range index fails inside RemoveAt.
            if (SelectedIndex == -1)
                throw new Exception("No netted share selected to remove.");

            // The share is removed only when the user answers Yes.
            if (System.Windows.MessageBox.Show("Are you sure you want to delete this netted share?", SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                colNettedShares.RemoveAt(SelectedIndex);
                IsDirty = true;
                RaisePropertyChanged("NettedShareCollection");
            }
        }

        public BasicCommand CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// Saving only closes the window, and it throws if the parameter is not a Window. The
        /// result stays readable through NettedShareVariables and IsDirty.
        /// </summary>
        private void CloseWindowSave(object parameter)
        {
            UIServices.SetBusyState();

            if (!(parameter is Window))
                throw new Exception("Unable to close window.");
            var win = parameter as Window;
            win.Close();
        }
        /// <summary>
        /// The read-only check comes first, so a read-only dialog reports that and skips the other
        /// checks.
        /// </summary>
        private bool CanCloseWindowSave(object obj)
        {
            if (isreadonly == true)
            {
                ErrorText = "Settings are read only.  Changes cannot be saved.";
                return false;
            }

            bool canadd = true;
            bool cansave = true;
            ProcessErrors(ref canadd, ref cansave);
            return cansave;
        }

        public BasicCommand CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(object parameter)
        {
            IsDirty = false;

            if (!(parameter is Window))
                throw new Exception("Unable to close window.");
            var win = parameter as Window;
            win.Close();
        }

        /// <summary>
        /// Rebuilt on every read. Shares with the same label overwrite each other, so only the last
        /// one is kept; ProcessErrors does not let such shares be saved.
        /// </summary>
        public SerializableDictionary<string, string[]> NettedShareVariables
        {
            get
            {
                SerializableDictionary<string, string[]> vars = new SerializableDictionary<string, string[]>();

                foreach (var share in colNettedShares)
                {
                    // Checked items are kept even when Valid is false, so a product that is no
                    // longer in the list but stays checked remains in the output.
                    vars[share.Label] = share.Products.Where(x => x.Checked).Select(x => x.Label).ToArray();
                }

                return vars;
            }
        }

        /// <summary>
        /// For each saved share, the constructor builds one item per current product, checked if
        /// the share includes it. It then adds a checked, invalid item for each included label that
        /// is not a current product. For example, products A, B, C and a saved share {B, D} give A
        /// unchecked, B checked, C unchecked and D checked with Valid false.
        /// </summary>
        public NettedSharesViewModel(IEnumerable<string> labels, IDictionary<string, string[]> netshares, bool isreadonly)
        {
            AddNettedShareCommand = new BasicCommand(AddNettedShare, CanAddNettedShare);
            // Remove is enabled only while SelectedIndex is not -1.
            RemoveNettedShareCommand = new BasicCommand(RemoveNettedShare, x => SelectedIndex != -1);
            CloseWindowSaveCommand = new BasicCommand(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);

            this.isreadonly = isreadonly;

            lstOptionLabels = labels.ToList();

            if (netshares != null)
            {
                isloading = true;

                foreach (var nskv in netshares.Keys)
                {
                    string[] includedoptions = netshares[nskv];

                    List<NetShareInfoItem> finaloptions = new List<NetShareInfoItem>();
                    finaloptions.AddRange(lstOptionLabels.Select(x => new NetShareInfoItem(new Action(NettedShareChanged)) { Label = x, Checked = includedoptions.Contains(x), Valid = true }));
                    finaloptions.AddRange(includedoptions.Where(x => !lstOptionLabels.Contains(x)).Select(x => new NetShareInfoItem(new Action(NettedShareChanged)) { Label = x, Checked = true, Valid = false }));

                    colNettedShares.Add(new NetShareInfo(new Action(NettedShareChanged)) { Label = nskv, Products = finaloptions.ToArray() });
                }

                isloading = false;
            }
        }

        /// <summary>
        /// Problems with the product list block both adding and saving, while problems with the
        /// shares block only saving. Each check returns as soon as it fails, except the last one,
        /// so only the first problem appears in ErrorText.
        /// </summary>
        private void ProcessErrors(ref bool canadd, ref bool cansave)
        {
            canadd = true;
            cansave = true;
            ErrorText = string.Empty;

            if (lstOptionLabels.Count == 0)
            {
                canadd = false;
                cansave = false;
                ErrorText = "There are no defined products.";
                return;
            }

            if (lstOptionLabels.Count != lstOptionLabels.Distinct().Count())
            {
                canadd = false;
                cansave = false;
                ErrorText = "Netted shares cannot be used when products have the same label.";
                return;
            }

            // Share labels are compared with default string equality.
            if (colNettedShares.Select(x => x.Label).Distinct().Count() != colNettedShares.Count)
            {
                cansave = false;
                ErrorText = "Netted share labels must be unique.";
                return;
            }

            // Labels are already known to be unique here, so the dictionary has one entry for each
            // share.
            SerializableDictionary<string,string[]> nstemp = NettedShareVariables;
            List<string> alvars = new List<string>();
            foreach (string[] vs in nstemp.Values)
                alvars.AddRange(vs);

            // A product that appears in more than one share repeats in the flattened list. For
            // example, {A, B} and {B, C} give A, B, B, C, which is 4 entries but only 3 distinct
            // ones.
            if (alvars.Count != alvars.Distinct().Count())
            {
                cansave = false;
                ErrorText = "Two netted shares include the same product.";
                return;
            }

            // A share with zero or one checked product fails this check.
            if (nstemp.Values.Any(v => v == null || v.Length < 2))
            {
                cansave = false;
                ErrorText = "A netted share must include at least two products.";
            }
        }
    }
}
