/*
 * Tests the conjoint attribute model, its Windows Forms editors and RespondentWeightInfo. The view
 * tests build SampleModel and host an AttributeModelView on a shown form. They then reach its
 * private grids, lists and tool strip items through Field and drive them as a user would, checking
 * both what the controls show and what is written back into the model. Other tests call
 * AttributeModel, InteractionForm and RespondentWeightInfo directly. These cover interaction term
 * counts per coding method, log-linear values, enum parsing from display text, one-based weighting
 * variables, dirty tracking and XML round trips.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using BRASATEC.Application;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Forms;
using BRASATEC.Forms.Controls;
using Xunit;

namespace BRASATEC.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Reads a private instance field declared on the owner's runtime type by name. A wrong
        /// name makes GetField return null and the call throw NullReferenceException; a wrong T
        /// throws InvalidCastException.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Brand (part-worth, 3 levels), Price (linear, 3 values) and Size (part-worth, 2 levels),
        /// with Brand interacting with Size.
        /// </summary>
        internal static AttributeModel SampleModel()
        {
            var model = new AttributeModel();
            model.AddAttribute("Brand", VariableDataType.Nominal, AttributeCodingMethod.PartWorth, AttributeRankOrder.NotRank, false);
            model.AddAttribute("Price", VariableDataType.Continuous, AttributeCodingMethod.Linear, AttributeRankOrder.BestToWorst, true);
            model.AddAttribute("Size", VariableDataType.Nominal, AttributeCodingMethod.PartWorth, AttributeRankOrder.NotRank, false);
            foreach (string level in new[] { "A", "B", "C" })
                model.AddAttributeLevel(0, level, 0);
            model.AddAttributeLevel(1, "$1", 1.0);
            model.AddAttributeLevel(1, "$2", 2.0);
            model.AddAttributeLevel(1, "$4", 4.0);
            model.AddAttributeLevel(2, "Small", 1);
            model.AddAttributeLevel(2, "Large", 2);
            model.AddInteraction(0, 2);
            return model;
        }

        /// <summary>
        /// Shows the view on a form, over the model, as a program hosts it.
        /// </summary>
        private static Form HostView(AttributeModelView view, IAttributeModel model)
        {
            // The form is shown before Initialize, the same order the FormsControls example uses;
            // the caller's using block disposes the returned form.
            var form = new Form { Width = 800, Height = 700 };
            form.Controls.Add(view);
            form.Show();
            view.Initialize(model, null, null);
            return form;
        }

        [Fact]
        public void AttributeModelView_ShowsTheModelAndWritesEditsBack()
        {
            var model = SampleModel();
            var view = new AttributeModelView { Dock = DockStyle.Fill };
            using (HostView(view, model))
            {
                var attributes = Field<System.Windows.Forms.DataGridView>(view, "gridAttributes");
                var levels = Field<System.Windows.Forms.DataGridView>(view, "gridLevels");
                var interactions = Field<ListView>(view, "lvInteractions");
                var totals = Field<ToolStripLabel>(view, "tslblInteractionTotals");

                // One grid row per attribute. The asserts show that column 0 holds the label,
                // column 1 the coding method and column 2 the rank order, as typed enum values.
                Assert.Equal(3, attributes.RowCount);
                Assert.Equal("Price", attributes[0, 1].Value);
                Assert.Equal(AttributeCodingMethod.Linear, attributes[1, 1].Value);
                Assert.Equal(AttributeRankOrder.BestToWorst, attributes[2, 1].Value);
                // The levels grid starts on the first attribute, Brand.
                Assert.Equal(new[] { "A", "B", "C" }, levels.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                Assert.Single(interactions.Items);
                Assert.Equal("Brand (Part Worth, 3 levels)", interactions.Items[0].SubItems[0].Text);
                // Sub-item 2 is the term count. Brand's 3 part-worth levels give 2 parameters and
                // Size's 2 levels give 1, so 2 × 1 = 2.
                Assert.Equal("2", interactions.Items[0].SubItems[2].Text);
                Assert.Equal("[1 interaction(s), 2 total interaction terms]", totals.Text);

                // Setting a cell value stands in for a user's edit; it must reach the model and
                // refresh the interaction text at once.
                attributes[0, 0].Value = "Make";
                Assert.Equal("Make", model.GetAttributeLabel(0));
                Assert.StartsWith("Make", interactions.Items[0].SubItems[0].Text);
                attributes[2, 0].Value = AttributeRankOrder.WorstToBest;
                Assert.Equal(AttributeRankOrder.WorstToBest, model.GetAttributeRankOrder(0));

                // Making row 1 current switches the levels grid to Price's levels; level 1 holds
                // 2.0 and formats as "2".
                attributes.CurrentCell = attributes[0, 1];
                Assert.Equal(2.0, levels[1, 1].Value);
                Assert.Equal("2", levels[1, 1].FormattedValue);
                // In the levels grid, column 0 edits the level label and column 1 its value.
                levels[0, 1].Value = "$3";
                levels[1, 1].Value = 3.0;
                Assert.Equal("$3", model.GetAttributeLevelLabel(1, 1));
                Assert.Equal(3.0, model.GetAttributeLevelValue(1, 1, false));

                // Excluding Size leaves it 0 parameters, so the Brand × Size interaction drops to
                // 0 terms.
                attributes[1, 2].Value = AttributeCodingMethod.Excluded;
                Assert.Equal(AttributeCodingMethod.Excluded, model.GetAttributeCodingMethod(2));
                Assert.Equal("0", interactions.Items[0].SubItems[2].Text);

                // Once every attribute is linear, each contributes 1 parameter, so Brand × Size
                // counts 1 × 1 = 1 term; the coding column follows the model.
                Field<ToolStripMenuItem>(view, "menuChangeAllLinear").PerformClick();
                Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(AttributeCodingMethod.Linear, model.GetAttributeCodingMethod(i)));
                Assert.Equal(AttributeCodingMethod.Linear, attributes[1, 2].Value);
                Assert.Equal("[1 interaction(s), 1 total interaction terms]", totals.Text);
            }
        }

        [Fact]
        public void AttributeModelView_CopiesAndPastesLabelsAndHidesInteractions()
        {
            var model = SampleModel();
            var view = new AttributeModelView { Dock = DockStyle.Fill };
            using (HostView(view, model))
            {
                var attributes = Field<System.Windows.Forms.DataGridView>(view, "gridAttributes");
                var split = Field<SplitContainer>(view, "splitContainerAttInt");

                // Labels are joined with Environment.NewLine, with no trailing line break.
                Field<ToolStripButton>(view, "tsbtCopyAttLabels").PerformClick();
                Assert.Equal("Brand" + Environment.NewLine + "Price" + Environment.NewLine + "Size", Clipboard.GetText());

                // Two lines replace only the first two labels; the trailing line break adds no
                // empty third label, so Size keeps its name.
                Clipboard.SetText("Make\r\nCost\r\n");
                Field<ToolStripButton>(view, "tsbtPasteAttLabels").PerformClick();
                Assert.Equal(new[] { "Make", "Cost", "Size" }, Enumerable.Range(0, 3).Select(model.GetAttributeLabel));

                // Ctrl+V in the grid pastes from the current cell; the designer lets no space
                // split the columns.
                Clipboard.SetText("Big Size");
                attributes.CurrentCell = attributes[0, 2];
                // ProcessCmdKey is protected, so it is called by reflection with Ctrl+V; true
                // means the grid handled the key.
                var message = new Message();
                var args = new object[] { message, Keys.Control | Keys.V };
                Assert.True((bool)attributes.GetType().GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(attributes, args));
                Assert.Equal("Big Size", model.GetAttributeLabel(2));

                var showHide = Field<ToolStripButton>(view, "tsbtShowHideInteractions");
                // Hiding fixes the splitter and moves it further out. Showing again must free it
                // and put it back at exactly the old distance.
                int shown = split.SplitterDistance;
                showHide.PerformClick();
                Assert.True(split.IsSplitterFixed);
                Assert.True(split.SplitterDistance > shown);
                showHide.PerformClick();
                Assert.False(split.IsSplitterFixed);
                Assert.Equal(shown, split.SplitterDistance);
            }
        }

        [Fact]
        public void InteractionForm_AddsAndEditsAnInteraction()
        {
            var model = SampleModel();
            using (var form = new InteractionForm())
            {
                form.Show();
                // With -1 the OK click adds a new interaction, taking the count from 1 to 2.
                form.Initialize(model, -1);
                var first = Field<ComboBox>(form, "cbAttribute1");
                var second = Field<ComboBox>(form, "cbAttribute2");
                var ok = Field<Button>(form, "btOK");
                first.SelectedIndex = 1;
                second.SelectedIndex = 1;
                // The same attribute in both boxes keeps OK disabled.
                Assert.False(ok.Enabled);
                second.SelectedIndex = 0;
                ok.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(2, model.InteractionCount);
                int a1 = -1, a2 = -1;
                model.GetInteraction(1, ref a1, ref a2);
                // The pair keeps the order chosen, Price then Brand, and is not sorted.
                Assert.Equal(new[] { 1, 0 }, new[] { a1, a2 });
            }
            using (var form = new InteractionForm())
            {
                form.Show();
                // With 0 the form loads interaction 0, Brand × Size, so the second box starts on
                // index 2. OK then replaces that interaction in place, and the count stays 2.
                form.Initialize(model, 0);
                Assert.Equal(2, Field<ComboBox>(form, "cbAttribute2").SelectedIndex);
                Field<ComboBox>(form, "cbAttribute2").SelectedIndex = 1;
                Field<Button>(form, "btOK").PerformClick();
                int a1 = -1, a2 = -1;
                model.GetInteraction(0, ref a1, ref a2);
                Assert.Equal(new[] { 0, 1 }, new[] { a1, a2 });
                Assert.Equal(2, model.InteractionCount);
            }
        }

        [Fact]
        public void AttributeModel_CountsParametersByCodingAndTransformsLogLinearValues()
        {
            var model = SampleModel();
            // Brand has 3 part-worth levels (2 parameters) and Size 2 (1 parameter).
            Assert.Equal(2, model.GetInteractionTermCount(0));
            // Adds Brand × Price as interaction 1. Brand's 2 parameters times linear Price's 1
            // give 2 terms, and with Brand × Size's 2 the total is 4.
            model.AddInteraction(0, 1);
            Assert.Equal(2, model.GetInteractionTermCount(1));
            Assert.Equal(4, model.GetTotalInteractionTerms());
            // Piecewise Brand still counts 2 parameters here, so the term count is unchanged.
            model.SetAttributeCodingMethod(0, AttributeCodingMethod.Piecewise);
            Assert.Equal(2, model.GetInteractionTermCount(1));
            // An excluded attribute contributes 0, making any interaction with it 0 terms.
            model.SetAttributeCodingMethod(1, AttributeCodingMethod.Excluded);
            Assert.Equal(0, model.GetInteractionTermCount(1));
            // Removing interaction 0 shifts Brand × Price down to index 0; with Price excluded the
            // total is 0.
            model.RemoveInteraction(0);
            Assert.Equal(1, model.InteractionCount);
            Assert.Equal(0, model.GetTotalInteractionTerms());

            Assert.Equal("Price (Excluded, 3 levels)", model.GetAttributeSummary(1));
            // With the flag true, an excluded attribute's values come back as stored.
            Assert.Equal(new[] { 1.0, 2.0, 4.0 }, model.GetAttributeLevelValues(1, true));
            model.SetAttributeCodingMethod(1, AttributeCodingMethod.LogLinear);
            // Once Price is log-linear, the flag true gives logged values, ln 4 ≈ 1.386 for the
            // third level. The single-level getter with false still gives the stored 4.
            Assert.Equal(Math.Log(4.0), model.GetAttributeLevelValues(1, true)[2]);
            Assert.Equal(4.0, model.GetAttributeLevelValue(1, 2, false));
            Assert.Equal(new[] { "Small", "Large" }, model.GetAttributeLevelLabels(2));

            // FromString accepts the enum name, a spaced display text and a lower-case hyphenated
            // form; an unknown name throws ArgumentException.
            Assert.Equal(AttributeCodingMethod.Categorical, "Categorical".FromString<AttributeCodingMethod>());
            Assert.Equal(AttributeCodingMethod.PartWorth, "Part Worth".FromString<AttributeCodingMethod>());
            Assert.Equal(AttributeCodingMethod.UserSpecified, "user-specified".FromString<AttributeCodingMethod>());
            Assert.Equal(AttributeCodingMethod.LogLinear, "LogLinear".FromString<AttributeCodingMethod>());
            Assert.Throws<ArgumentException>(() => "Cubic".FromString<AttributeCodingMethod>());
        }

        [Fact]
        public void RespondentWeightInfo_WeighsByItsOneBasedVariable()
        {
            var info = new RespondentWeightInfo();
            var answers = new[] { 2.5, double.NaN, 0.5 };
            // With no weighting variable set, every respondent weighs 1.
            Assert.Equal(1, info.GetRespondentWeight(answers));
            // The variable is one-based: 3 reads answers[2], 0.5.
            info.WeightingVariable = 3;
            Assert.Equal(0.5, info.GetRespondentWeight(answers));
            // A missing answer, NaN, weighs 0 rather than giving NaN.
            info.WeightingVariable = 2;
            Assert.Equal(0, info.GetRespondentWeight(answers));
            // 4 is past the three answers and -1 is below the range; both throw ArgumentException.
            info.WeightingVariable = 4;
            Assert.Throws<ArgumentException>(() => info.GetRespondentWeight(answers));
            info.WeightingVariable = -1;
            Assert.Throws<ArgumentException>(() => info.GetRespondentWeight(answers));
        }

        [Fact]
        public void RespondentWeightInfo_TracksDirtyOncePerHandlerAndNotFromXml()
        {
            var info = new RespondentWeightInfo();
            int calls = 0;
            DirtyEventHandler handler = (s, e) => { calls++; Assert.True(e.IsDirty); };
            info.DirtyChanged += handler;
            // The same handler subscribed twice is still called once, and setting the same value
            // again raises nothing more.
            info.DirtyChanged += handler;
            info.WeightingVariable = 2;
            info.WeightingVariable = 2;
            Assert.True(info.IsDirty);
            Assert.Equal(1, calls);
            // Unsubscribed first so that, should ClearDirty raise DirtyChanged, the handler's
            // assertion that IsDirty is true is not hit.
            info.DirtyChanged -= handler;
            info.ClearDirty();
            Assert.False(info.IsDirty);

            // XmlSerializer restores WeightingVariable through its public setter, yet the object
            // read back must not come out dirty.
            var serializer = new XmlSerializer(typeof(RespondentWeightInfo));
            var text = new StringWriter();
            serializer.Serialize(text, info);
            var read = (RespondentWeightInfo)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal(2, read.WeightingVariable);
            Assert.False(read.IsDirty);
        }
    }
}
