/*
 * Holds the editable copy of a conjoint model's attribute table for a dialog: one view model per
 * attribute, one per level, and a dialog view model that owns them. Create copies labels, types,
 * price flags and level values out of an IAttributeInfo. Each attribute and level reports edits
 * through IsDirtyChanged, which raises the dialog's IsDirty. CanCloseWindowSave checks the whole
 * table and puts the first problem in ErrorText, and FromViewModel writes the edited table back by
 * index. Expander open or closed state is kept in application settings, under keys built from the
 * exercise, the utility run and the attribute index.
 */
using BRASATEC.Windows.Application;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows;
using BRASATEC.Analysis.Simulation.Conjoint;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Each setter sets IsDirty only when the value really changes, but raises PropertyChanged on
    /// every assignment.
    /// </summary>
    class AttributeViewModel : ViewModelBase
    {
        private string attributelabel = String.Empty;
        private bool iscontinuous;
        private bool isprice;
        private bool isexpanded;

        public string AttributeLabel
        {
            get { return attributelabel; }
            set { if (attributelabel != value) { attributelabel = value; IsDirty = true; } RaisePropertyChanged("AttributeLabel"); }
        }

        public ObservableCollection<AttributeLevelViewModel> Levels { get; set; }
        public bool IsContinuous
        {
            get { return iscontinuous; }
            set { if (iscontinuous != value) { iscontinuous = value; IsDirty = true; } RaisePropertyChanged("IsContinuous"); }
        }

        public bool IsPrice
        {
            get { return isprice; }
            // Turning price on also turns IsContinuous on, which marks the attribute dirty as
            // well. Turning price off leaves IsContinuous as it is.
            set { if (isprice != value) { isprice = value; if(isprice&&!IsContinuous) IsContinuous = true; IsDirty = true; } RaisePropertyChanged("IsPrice"); }
        }

        public bool IsExpanded
        {
            get { return isexpanded; }
            // Expansion is view state only: it never sets IsDirty, and SaveExpanders stores it
            // separately.
            set { isexpanded = value; RaisePropertyChanged("IsExpanded"); }
        }

        private bool isdirty;
        public event EventHandler IsDirtyChanged;
        public bool IsDirty
        {
            get { return isdirty; }
            // Every assignment fires IsDirtyChanged, including assigning false or the same value
            // again.
            internal set { isdirty = value; RaisePropertyChanged("IsDirty"); if (IsDirtyChanged != null) IsDirtyChanged(this, EventArgs.Empty); }
        }
    }

    class AttributeLevelViewModel : ViewModelBase
    {
        private string label = String.Empty;
        public string Label
        {
            get { return label; }
            set { if (label != value) { label = value; IsDirty = true; } RaisePropertyChanged("Label"); }
        }

        private string value = String.Empty;
        public string Value
        {
            get { return this.value; }
            // A string that double.TryParse accepts in the current culture is rewritten through
            // NoScientificNotation before it is stored. Other text is stored as typed, so
            // CanCloseWindowSave can report it.
            set {
                double val = 0;
                if (double.TryParse(value, out val))
                    value = MiscExtensions.NoScientificNotation(val);
                if (this.value != value) { this.value = value; IsDirty = true; } RaisePropertyChanged("Value"); }
        }

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set { selected = value; RaisePropertyChanged("Selected"); }
        }


        private bool isdirty;
        public event EventHandler IsDirtyChanged;
        public bool IsDirty
        {
            get { return isdirty; }
            internal set { isdirty = value; RaisePropertyChanged("IsDirty"); if (IsDirtyChanged != null) IsDirtyChanged(this, EventArgs.Empty); }
        }
    }

    class AttributeInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// The prefix is the runtime type's full name with ".AttributeInfoViewModel" appended, and
        /// it forms part of every expander settings key.
        /// </summary>
        private string SettingsBasePrefix { get { return this.GetType().ToString() + ".AttributeInfoViewModel"; } }

        private bool isreadonly;
        public bool AllowLabelEditing { get; private set; }

        public ObservableCollection<AttributeViewModel> Attributes { get; set; }

        private string exerciselabel = string.Empty;
        private string selectedutilityrun = string.Empty;

        private string errortext = string.Empty;
        public string ErrorText { get { return errortext; } private set { errortext = value; RaisePropertyChanged("ErrorText"); } }

        public bool IsFileMenuVersion { get; private set; }


        /// <summary>
        /// This is a plain property with no change notification, and only the file-menu price
        /// checks in CanCloseWindowSave read it.
        /// </summary>
        public bool HasNoPriceAttribute { get; set; }

        /// <summary>
        /// Instances come only from Create or Clone, and both of these run this constructor to get
        /// the commands.
        /// </summary>
        private AttributeInfoViewModel()
        {
            this.CloseWindowSaveCommand = new BasicCommand(CloseWindowSave, CanCloseWindowSave);
            this.CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);
        }

        /// <summary>
        /// The object initializers below run the property setters, so a new attribute or level can
        /// start with IsDirty true. The IsDirtyChanged handlers are attached after the
        /// initializers, so loading the data does not mark the dialog dirty.
        /// </summary>
        public static AttributeInfoViewModel Create(BRASATEC.Data.Conjoint.IAttributeInfo model, bool isreadonly, bool isfilemenuversion, string strExerciseName ="",string strSelectedUtilityRun = "")
        {
            AttributeInfoViewModel vm = new AttributeInfoViewModel();
            vm.exerciselabel = strExerciseName;
            vm.selectedutilityrun = strSelectedUtilityRun;
            vm.isreadonly = isreadonly;
            vm.IsFileMenuVersion = isfilemenuversion;
            vm.Attributes = new ObservableCollection<AttributeViewModel>();
            for (var i = 0; i < model.AttributeCount; i++)
            {
                AttributeViewModel attvm = new AttributeViewModel()
                {
                    AttributeLabel = model.GetAttributeLabel(i),
                    IsContinuous = (model.GetAttributeVariableType(i) == BRASATEC.Data.VariableDataType.Continuous),
                    IsPrice = model.GetAttributeIsPrice(i),

                };

                if (!vm.IsFileMenuVersion)
                {
                    // The saved text must equal Boolean.TrueString ("True") to expand the
                    // attribute; a missing setting defaults to "False". For example, exercise "E",
                    // run "R" and i = 2 read the key
                    // "E.R.<type>.AttributeInfoViewModel.Expander2".
                    attvm.IsExpanded = ApplicationSettingsHelper.Get(vm.exerciselabel + "." + vm.selectedutilityrun + "." + vm.SettingsBasePrefix + ".Expander" + i, "False") == Boolean.TrueString;
                }
                else
                {
                    // The file-menu version ignores saved state and opens only the first
                    // attribute.
                    attvm.IsExpanded = i == 0;
                }

                ObservableCollection<AttributeLevelViewModel> levels = new ObservableCollection<AttributeLevelViewModel>();
                var labels = model.GetAttributeLevelLabels(i).ToList();
                // Labels and values are paired by position, so vals must have at least as many
                // entries as labels.
                var vals = model.GetAttributeLevelValues(i, false).ToList();
                for (var j = 0; j < labels.Count; j++)
                {
                    AttributeLevelViewModel levelvm = new AttributeLevelViewModel()
                    {
                        Label = labels[j],
                        Value = vals[j].NoScientificNotation(),
                    };
                    // levelvm is declared inside the loop, so each handler sees its own level. The
                    // OR keeps the dialog dirty once any level is dirty, until CloseWindowCancel
                    // clears it.
                    levelvm.IsDirtyChanged += (sender, args) => { vm.IsDirty = vm.IsDirty || levelvm.IsDirty; };

                    levels.Add(levelvm);
                }
                attvm.Levels = levels;
                attvm.IsDirtyChanged += (sender, args) => { vm.IsDirty = vm.IsDirty || attvm.IsDirty; };
                vm.Attributes.Add(attvm);
            }

            vm.AllowLabelEditing = !isreadonly;
            return vm;
        }

        /// <summary>
        /// The copy is shallow. It gets a new collection, but the AttributeViewModel objects are
        /// the same ones. The handlers attached in Create still point at the original view model,
        /// so edits made through the clone mark the original dirty. IsDirty itself is not copied.
        /// </summary>
        public AttributeInfoViewModel Clone()
        {
            return new AttributeInfoViewModel
            {
                isreadonly = this.isreadonly,
                exerciselabel = this.exerciselabel,
                selectedutilityrun=this.selectedutilityrun,
                AllowLabelEditing = this.AllowLabelEditing,
                Attributes = new ObservableCollection<AttributeViewModel>(this.Attributes),
                IsFileMenuVersion = this.IsFileMenuVersion,
                HasNoPriceAttribute = this.HasNoPriceAttribute,

            };
        }

        /// <summary>
        /// This method assumes attinfo has at least as many attributes and levels as this view
        /// model, because it writes by index. Variable type and price are written inside the level
        /// loop, so an attribute with no levels gets neither.
        /// </summary>
        public void FromViewModel(BRASATEC.Data.Conjoint.IAttributeInfo attinfo)
        {
            for (int i = 0; i < this.Attributes.Count; i++)
            {
                AttributeViewModel att = this.Attributes[i];
                attinfo.SetAttributeLabel(i, att.AttributeLabel);

                for (int j = 0; j < att.Levels.Count; j++)
                {
                    AttributeLevelViewModel level = att.Levels[j];
                    attinfo.SetAttributeLevelLabel(i, j, level.Label);
                    attinfo.SetAttributeLevelValue(i, j, (att.IsContinuous ? Convert.ToDouble(level.Value) : (j + 1)));
                    attinfo.SetAttributeVariableType(i, att.IsContinuous ? BRASATEC.Data.VariableDataType.Continuous : BRASATEC.Data.VariableDataType.Nominal);
                    attinfo.SetAttributeIsPrice(i, att.IsPrice);
                }
            }
        }

        public BasicCommand CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// Saving only stores the expander states and closes the window; it does not call
        /// FromViewModel.
        /// </summary>
        private void CloseWindowSave(object parameter)
        {
            SaveExpanders();
            Window win = parameter as Window;
            if (win != null)
                win.Close();
        }
        /// <summary>
        /// The checks run in a fixed order, and the first one that fails sets ErrorText and returns
        /// false. Passing every check clears ErrorText.
        /// </summary>
        private bool CanCloseWindowSave(object parameter)
        {
            if (isreadonly)
            {
                ErrorText = "Attribute information is read only.  Changes cannot be saved.";
                return false;
            }

            // Labels are grouped with default, case-sensitive string equality; for example, A, B,
            // A gives 3 attributes but 2 groups. This check runs before the blank check, so two
            // blank labels are reported as duplicates.
            if (Attributes.Count != Attributes.GroupBy(v => v.AttributeLabel).Select(grp => grp.First()).Count())
            {
                ErrorText = "Attribute Labels must be unique.";
                return false;
            }

            if (Attributes.Any(v => string.IsNullOrEmpty(v.AttributeLabel)))
            {
                ErrorText = "Attribute Labels may not be blank.";
                return false;
            }

            foreach (AttributeViewModel att in Attributes)
            {
                if (att.Levels.Count != att.Levels.GroupBy(x => x.Label).Select(grp => grp.First()).Count())
                {
                    var dupes = att.Levels.GroupBy(x => x.Label)
                                        .Where(group => group.Count() > 1)
                                        .Select(group => group.Key)
                                        .ToArray();

                    // With one duplicated label the message is a single line; with several, each
                    // duplicated label goes on its own line.
                    if (dupes.Count() == 1)
                    {
                        ErrorText = string.Format("The following level label was duplicated in the attribute '{0}': '{1}'.", att.AttributeLabel, dupes.First());
                    }
                    else
                    {
                        ErrorText = string.Format("The following level labels were duplicated in the attribute '{0}':\n{1}",att.AttributeLabel, string.Join("\n",dupes));
                    }

                    return false;
                }

                if (att.Levels.Any(y => string.IsNullOrEmpty(y.Label)))
                {
                    ErrorText = "Level labels may not be blank.";
                    return false;
                }
                if (att.IsContinuous)
                {
                    double temp;
                    // Parsing uses the current culture, the same way the Value setter parses.
                    if (att.Levels.Any(y => (string.IsNullOrEmpty(y.Value) || !double.TryParse(y.Value, out temp))))
                    {
                        // The currency message appears if any level in this attribute contains $,
                        // £ or €, even one that is not among the levels that failed to parse.
                        ErrorText = (att.Levels.Any(y => (y.Value != null && y.Value.IndexOfAny(new char[] { '$', '\u00A3', '\u20AC' }) != -1)) 
                                        ? "Level Values may not contain currency symbols. " : "Level Values must be decimal numbers.");
                        return false;
                    }
                    // Values are compared as stored strings, not as numbers.
                    if (att.Levels.Count != att.Levels.GroupBy(x => x.Value).Select(grp => grp.First()).Count())
                    {
                        ErrorText = "Level Values must be unique.";
                        return false;
                    }
                    if (!ValuesDescendingOrAscending(att.Levels.Select(x => x.Value)))
                    {
                        ErrorText = "Level Values must be in ascending or descending order.";
                        return false;
                    }
                }
            }

            // The file-menu version needs exactly one of two things: at least one price attribute,
            // or the no-price box checked. More than one price attribute is allowed.
            if (IsFileMenuVersion && !HasNoPriceAttribute)
            {
                if (Attributes.All(v => !v.IsPrice))
                {
                    ErrorText = "Select a price attribute or check the box that no price attribute is present to continue.";
                    return false;
                }
            }
            if (IsFileMenuVersion && HasNoPriceAttribute)
            {
                if (Attributes.Any(v => v.IsPrice))
                {
                    ErrorText = "You have selected price attributes and also checked the box that no price attribute is present.  Uncheck selected price attributes or uncheck \"no price attribute is present\" to continue.";
                    return false;
                }
            }

            ErrorText = String.Empty;
            return true;
        }

        public BasicCommand CloseWindowCancelCommand { get; private set; }
        /// <summary>
        /// Cancel still stores the expander states, then clears IsDirty, which fires
        /// IsDirtyChanged.
        /// </summary>
        private void CloseWindowCancel(object parameter)
        {
            SaveExpanders();
            IsDirty = false;
            Window win = parameter as Window;
            if (win != null)
                win.Close();
        }

        /// <summary>
        /// The keys are built exactly as in Create, so the next Create reads back these values.
        /// </summary>
        private void SaveExpanders()
        {
            for (var i = 0; i < Attributes.Count; i++)
            {
                AttributeViewModel att = this.Attributes[i];
                ApplicationSettingsHelper.AddOrUpdate(this.exerciselabel + "." + this.selectedutilityrun + "." + this.SettingsBasePrefix + ".Expander" + i, att.IsExpanded.ToString());
            }
        }


        /// <summary>
        /// Returns true for strictly increasing or strictly decreasing sequences. Equal neighbours
        /// fail both passes; for example, 1,3,2 fails both. The first pass tests increasing order.
        /// An empty or single-value sequence returns true.
        /// </summary>
        bool ValuesDescendingOrAscending(IEnumerable<string> values)
        {
            // The first pass starts from Double.MinValue, so the first value passes unless it
            // equals that bound. For example, 5, 3, 1 fails this pass at 3 and then passes the
            // descending pass.
            bool isAscSoFar = true;
            double desiredMinValue = Double.MinValue;
            foreach (var val in values)
            {
                var dval = Convert.ToDouble(val);
                if (dval > desiredMinValue)
                {
                    desiredMinValue = dval;
                }
                else
                {
                    isAscSoFar = false;
                    break;
                }
            }
            if (isAscSoFar) 
                return true;

            bool isDescSoFar = true;
            double desiredMaxValue = Double.MaxValue;
            foreach (var val in values)
            {
                var dval = Convert.ToDouble(val);
                if (dval < desiredMaxValue)
                {
                    desiredMaxValue = dval;
                }
                else
                {
                    isDescSoFar = false;
                    break;
                }
            }
            return isDescSoFar;
        }

        private bool isdirty;
        public event EventHandler IsDirtyChanged;
        /// <summary>
        /// Create's handlers set this value whenever an attribute or level reports a change.
        /// </summary>
        public bool IsDirty
        {
            get { return isdirty; }
            internal set { isdirty = value; RaisePropertyChanged("IsDirty"); if (IsDirtyChanged != null) IsDirtyChanged(this, EventArgs.Empty); }
        }
    }
}
