/*
 * Builds one demo window and runs it as the application's only form. The controls are created and
 * configured first, including a small three-attribute conjoint model for the AttributeModelView.
 * They are then added to the form in a single AddRange call. The model view is initialized only
 * after it is on the form, and Application.Run blocks until the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Forms.Controls;

namespace FormsControls
{
    /// <summary>
    /// Shows each control of BRASATEC.Forms.Controls on one form, and an AttributeModelView.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs the main thread in a single-threaded apartment; the clipboard and
        /// drag-and-drop also depend on it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must run before any control is created so the controls draw with the system's visual
            // styles.
            Application.EnableVisualStyles();
            Form form = new Form { Text = "BRASATEC Forms Controls", ClientSize = new Size(1100, 900) };

            // The top half is laid out in four 250-pixel columns at x = 10, 280, 550 and 820; the
            // first block of boxes ends above y = 270 and the lists start at y = 280.
            var label = new AutoWrapLabel { Location = new Point(10, 10), Width = 250, Text = "AutoWrapLabel: this text wraps at the label's width, and the label grows to fit it." };
            var radioBox1 = new RadioGroupBox { Location = new Point(10, 80), Size = new Size(250, 60), Text = "RadioGroupBox one", Checked = true };
            var radioBox2 = new RadioGroupBox { Location = new Point(10, 150), Size = new Size(250, 60), Text = "RadioGroupBox two" };

            var checkPanel = new CheckBoxPanel { Location = new Point(280, 10), Size = new Size(250, 120), Text = "CheckBoxPanel", Checked = true };
            // A child added to a panel is placed relative to the panel, not the form.
            checkPanel.Controls.Add(new TextBox { Location = new Point(10, 30), Width = 200, Text = "enabled while checked" });
            var groupPanel = new GroupPanel { Location = new Point(280, 140), Size = new Size(250, 120), Text = "GroupPanel" };
            // HelpRequested is the standard Control event raised when the user asks for help, such
            // as by pressing F1 while the control has focus; here it only shows a message.
            groupPanel.HelpRequested += (s, e) => MessageBox.Show("Help on this topic");
            groupPanel.Controls.Add(new Label { Location = new Point(10, 30), AutoSize = true, Text = "Fold me from the header." });

            var radioPanel1 = new RadioPanel { Location = new Point(550, 10), Size = new Size(250, 120), Text = "RadioPanel one", Checked = true };
            radioPanel1.Controls.Add(new TextBox { Location = new Point(10, 30), Width = 200, Text = "child of panel one" });
            var radioPanel2 = new RadioPanel { Location = new Point(550, 140), Size = new Size(250, 120), Text = "RadioPanel two" };
            radioPanel2.Controls.Add(new TextBox { Location = new Point(10, 30), Width = 200, Text = "child of panel two" });

            var collapsible = new CollapsibleGroupBox { Location = new Point(820, 10), Text = "CollapsibleGroupBox" };
            collapsible.Size = new Size(250, 120);
            collapsible.Controls.Add(new Label { Location = new Point(10, 30), AutoSize = true, Text = "Click the box to fold." });

            // Qualified because System.Windows.Forms, also imported, has a CheckedListBox of its
            // own, so the bare name would be ambiguous.
            var checkedList = new BRASATEC.Forms.Controls.CheckedListBox { Location = new Point(10, 280), Size = new Size(250, 100) };
            checkedList.Items.AddRange(new object[] { "CheckedListBox", "locked item", "free item" });
            // Indexes are zero-based into Items, so this names "locked item".
            checkedList.DisabledItems = new[] { 1 };

            var multi = new MultiOptionListBox { Location = new Point(280, 280), Size = new Size(250, 140) };
            multi.AddVariable(0, "Gender", "Female", "Male");
            multi.AddVariable(1, "Region", "North", "South", "West");
            // The 1 matches the first argument given to AddVariable for Region.
            multi.SetSelectedVariable(1, true);

            var radioList = new RadioListBox { Location = new Point(550, 280), Size = new Size(250, 100) };
            radioList.Items.AddRange(new object[] { "RadioListBox", "second", "third" });
            radioList.SelectedIndex = 0;

            var restore = new RestoreContainer { Location = new Point(820, 280), Size = new Size(250, 140) };
            restore.Panel1.Controls.Add(new Label { Location = new Point(10, 10), AutoSize = true, Text = "RestoreContainer" });
            restore.RestoreClicked += (s, e) => MessageBox.Show("Restore defaults");

            // Attributes are indexed in the order added: Brand 0, Price 1, Size 2.
            // AddAttributeLevel and AddInteraction refer to them by these indexes.
            var model = new AttributeModel();
            model.AddAttribute("Brand", VariableDataType.Nominal, AttributeCodingMethod.PartWorth, AttributeRankOrder.NotRank, false);
            model.AddAttribute("Price", VariableDataType.Continuous, AttributeCodingMethod.Linear, AttributeRankOrder.BestToWorst, true);
            model.AddAttribute("Size", VariableDataType.Nominal, AttributeCodingMethod.PartWorth, AttributeRankOrder.NotRank, false);
            // Brand's levels are all given the value 0; only Price and Size carry distinct level
            // values.
            foreach (string level in new[] { "Acme", "Globex", "Initech" })
                model.AddAttributeLevel(0, level, 0);
            // The double is formatted with the current culture, so the label reads "$1.99" under a
            // culture with a period as decimal separator and "$1,99" under one with a comma.
            foreach (double price in new[] { 1.99, 2.49, 2.99 })
                model.AddAttributeLevel(1, "$" + price, price);
            model.AddAttributeLevel(2, "Small", 1);
            model.AddAttributeLevel(2, "Large", 2);
            // Brand with Size, by attribute index.
            model.AddInteraction(0, 2);
            var modelView = new AttributeModelView { Location = new Point(10, 440), Size = new Size(1080, 450) };

            // All controls go onto the form in one call; the model view starts at y = 440, below
            // the lowest of the others, which ends at y = 420.
            form.Controls.AddRange(new Control[] { modelView, label, radioBox1, radioBox2, checkPanel, groupPanel, radioPanel1, radioPanel2,
                collapsible, checkedList, multi, radioList, restore });
            // The view is initialized after it is on the form, the same order CoreTests.HostView
            // uses; the last two arguments are passed as null.
            modelView.Initialize(model, null, null);
            // Blocks, pumping messages, until the form is closed, and Main then returns.
            Application.Run(form);
        }
    }
}
