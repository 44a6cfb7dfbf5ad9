/*
 * Drives the view models behind the attribute, conditional pricing, netted share and Excel
 * simulator dialogs, from small attribute models or plain arrays. Each test edits a view model the
 * way bound controls would. It then reads the save or accept command's CanExecute together with
 * ErrorText to see which check fails first. For the save paths it calls FromViewModel to write the
 * edits back. Checks are tested one fix at a time, so the order of assignments in each test
 * decides which message is expected next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Windows.Simulation.Conjoint;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The dialogs' view models, on the paths that touch no WPF type.
    /// </summary>
    public class SimulatorDialogTests
    {
        [Fact]
        public void AttributeDialog_ReadsTheModelAndWritesTheEditsBack()
        {
            // The false argument opens the dialog for editing. The test expects three attributes,
            // with Price second, marked as price and continuous, and its third level shown as 4.
            var model = CoreTests.SampleModel();
            var vm = AttributeInfoViewModel.Create(model, false, true);
            Assert.Equal(3, vm.Attributes.Count);
            Assert.True(vm.Attributes[1].IsPrice && vm.Attributes[1].IsContinuous);
            Assert.Equal("4", vm.Attributes[1].Levels[2].Value);
            Assert.False(vm.IsDirty);

            vm.Attributes[0].AttributeLabel = "Make";
            // The value is entered in exponent form, and the test expects it to be shown back as
            // 5.
            vm.Attributes[1].Levels[2].Value = "5E0";
            // Size becomes continuous, and its second level becomes Huge with value 3.
            vm.Attributes[2].IsContinuous = true;
            vm.Attributes[2].Levels[1].Label = "Huge";
            vm.Attributes[2].Levels[1].Value = "3";
            Assert.True(vm.IsDirty);
            Assert.Equal("5", vm.Attributes[1].Levels[2].Value);
            Assert.True(vm.CloseWindowSaveCommand.CanExecute(null), vm.ErrorText);

            // Writing back keeps whatever was not edited: Brand keeps its values 1 to 3 and
            // nominal type, and Price keeps its price flag.
            vm.FromViewModel(model);
            Assert.Equal("Make", model.GetAttributeLabel(0));
            Assert.Equal(5.0, model.GetAttributeLevelValue(1, 2, false));
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, model.GetAttributeLevelValues(0, false));
            Assert.Equal(VariableDataType.Nominal, model.GetAttributeVariableType(0));
            Assert.Equal(VariableDataType.Continuous, model.GetAttributeVariableType(2));
            Assert.Equal(new[] { "Small", "Huge" }, model.GetAttributeLevelLabels(2));
            Assert.Equal(3.0, model.GetAttributeLevelValue(2, 1, false));
            Assert.True(model.GetAttributeIsPrice(1));
        }

        [Fact]
        public void AttributeDialog_ChecksInOrder()
        {
            Func<bool, AttributeInfoViewModel> open = readOnly => AttributeInfoViewModel.Create(CoreTests.SampleModel(), readOnly, true);
            // Returns null when saving is allowed, otherwise the message of the first failing
            // check.
            Func<AttributeInfoViewModel, string> error = vm => vm.CloseWindowSaveCommand.CanExecute(null) ? null : vm.ErrorText;

            // A read-only dialog fails before any content check runs.
            Assert.Equal("Attribute information is read only.  Changes cannot be saved.", error(open(true)));

            var dialog = open(false);
            // Two blank labels are also equal, so uniqueness is reported before blankness.
            // Restoring Size then leaves only the blank Brand label.
            dialog.Attributes[0].AttributeLabel = "";
            dialog.Attributes[2].AttributeLabel = "";
            Assert.Equal("Attribute Labels must be unique.", error(dialog));
            dialog.Attributes[2].AttributeLabel = "Size";
            Assert.Equal("Attribute Labels may not be blank.", error(dialog));
            dialog.Attributes[0].AttributeLabel = "Brand";

            // Brand's second level gets the same label as its first, A.
            dialog.Attributes[0].Levels[1].Label = "A";
            Assert.Equal("The following level label was duplicated in the attribute 'Brand': 'A'.", error(dialog));
            dialog.Attributes[2].Levels[1].Label = "Small";
            dialog.Attributes[0].Levels[1].Label = "B";
            // Small restored on level 1, plus two extra Size levels both labelled Large, gives two
            // duplicated labels, listed one per line after a newline.
            dialog.Attributes[2].Levels.Add(new AttributeLevelViewModel { Label = "Large" });
            dialog.Attributes[2].Levels.Add(new AttributeLevelViewModel { Label = "Large" });
            Assert.Equal("The following level labels were duplicated in the attribute 'Size':\nSmall\nLarge", error(dialog));
            // The extra levels are removed from the end, leaving Size's original two.
            dialog.Attributes[2].Levels.RemoveAt(3);
            dialog.Attributes[2].Levels.RemoveAt(2);
            dialog.Attributes[2].Levels[1].Label = "";
            Assert.Equal("Level labels may not be blank.", error(dialog));
            dialog.Attributes[2].Levels[1].Label = "Large";

            var price = dialog.Attributes[1].Levels;
            // Price's first level value is checked in stages. First a currency sign, then text,
            // then 2.0, which the test expects to duplicate another level. Then 3, which breaks
            // the order, and finally 0.5, which passes. The currency message ends with a space and
            // is compared exactly.
            price[0].Value = "$1";
            Assert.Equal("Level Values may not contain currency symbols. ", error(dialog));
            price[0].Value = "one";
            Assert.Equal("Level Values must be decimal numbers.", error(dialog));
            price[0].Value = "2.0";
            Assert.Equal("Level Values must be unique.", error(dialog));
            price[0].Value = "3";
            Assert.Equal("Level Values must be in ascending or descending order.", error(dialog));
            price[0].Value = "0.5";
            Assert.Null(error(dialog));

            // Removing the only price flag requires the no-price box. Marking Size as price then
            // conflicts with that box, and marking it also makes Size continuous.
            dialog.Attributes[1].IsPrice = false;
            Assert.Equal("Select a price attribute or check the box that no price attribute is present to continue.", error(dialog));
            dialog.HasNoPriceAttribute = true;
            Assert.Null(error(dialog));
            dialog.Attributes[2].IsPrice = true;
            Assert.True(dialog.Attributes[2].IsContinuous);
            Assert.StartsWith("You have selected price attributes and also checked the box", error(dialog));
        }

        /// <summary>
        /// Brand (3 levels), Price (3 levels) and Size (2 levels); Price and Size are price
        /// attributes.
        /// </summary>
        private static AttributeModel PricingModel()
        {
            var model = CoreTests.SampleModel();
            // Size's price flag is turned on here; Price is already a price attribute in the
            // sample model.
            model.SetAttributeIsPrice(2, true);
            return model;
        }

        private static ConditionalPricingTableViewModel FreshTable(ConditionalPricingViewModel parent, IAttributeInfo model, int price, params int[] dependsOn)
        {
            // The attribute list starts with the price attribute, followed by those it depends on.
            // No tuples, values or labels are supplied, so FillPriceRowsFromScratch builds the
            // rows, and the table is added to the parent's list.
            var table = ConditionalPricingTableViewModel.FromModel(parent, model, price, new[] { price }.Concat(dependsOn).ToArray(), new int[0][], new string[0], new double[0], true);
            table.FillPriceRowsFromScratch();
            parent.PricingTables.Add(table);
            return table;
        }

        [Fact]
        public void ConditionalPricingDialog_LoadsExternalAndLocalTablesAndWritesThemBack()
        {
            var model = PricingModel();
            var external = new ConditionalPriceInfo();
            // An external table for Price depending on Brand. Tuples hold the Price level and then
            // the Brand level, with Brand level 0 shown as N/A. The third row's value is NaN with
            // an empty label.
            external.AddTable(1, new[] { 1, 0 }, new[] { new[] { 1, 1 }, new[] { 2, 1 }, new[] { 3, 0 } }, new[] { 1.5, 2.5, double.NaN }, new[] { "$1.50", "$2.50", "" });
            external.SetMissingsIncluded(0, true);
            var local = new ConditionalPriceInfo();
            // A disabled local table for Price depending on Size, whose value is small enough to
            // test how it is displayed.
            local.AddTable(1, new[] { 1, 2 }, new[] { new[] { 1, 2 } }, new[] { 0.000001 }, new[] { "tiny" });
            local.SetTableEnabled(0, false);

            var vm = ConditionalPricingViewModel.Create(external, local, model, "Exercise", "Run", false);
            Assert.Equal(2, vm.PricingTables.Count);
            var first = vm.PricingTables[0];
            Assert.Equal("Price", first.PricingTableName);
            // The second table for the same attribute gets the suffix (2).
            Assert.Equal("Price (2)", vm.PricingTables[1].PricingTableName);
            // External tables are read only, and the local table reads as not included because it
            // was disabled.
            Assert.True(first.ExternalReadOnly && first.UseMissingLevels && first.IsIncluded);
            Assert.False(vm.PricingTables[1].ExternalReadOnly || vm.PricingTables[1].IsIncluded);
            Assert.Equal(new[] { "Price", "Brand", "Value", "Displayed Text" }, first.ColumnNames);
            // Row 1 is tuple {2, 1}, so its Price column shows Price's second level as $2. Row 2
            // has Brand level 0, shown as N/A.
            Assert.Equal("$2", first.ConditionalPriceRows[1]["Price"]);
            Assert.Equal("N/A", first.ConditionalPriceRows[2]["Brand"]);
            // The small value is shown in plain decimals rather than in exponent form.
            Assert.Equal("0.000001", vm.PricingTables[1].ConditionalPriceRows[0]["Value"]);
            Assert.False(vm.IsDirty);
            Assert.True(vm.RemovePricingTableCommand.CanExecute(null));
            // Remove is disabled while no table is selected.
            vm.SelectedIndex = -1;
            Assert.False(vm.RemovePricingTableCommand.CanExecute(null));

            first.ConditionalPriceRows[0]["Value"] = "1.75";
            Assert.True(vm.IsDirty);
            vm.PricingTables[1].IsIncluded = true;
            // The edited external value and the newly included local table are written back to
            // their two infos.
            vm.FromViewModel(external, local);

            int price = -1;
            int[] atts = null;
            int[][] tuples = null;
            double[] values = null;
            string[] labels = null;
            external.GetTable(0, ref price, ref atts, ref tuples, ref values, ref labels);
            Assert.Equal(1, external.TableCount);
            Assert.Equal(new[] { 1, 0 }, atts);
            Assert.Equal(new[] { new[] { 1, 1 }, new[] { 2, 1 }, new[] { 3, 0 } }, tuples);
            // Only the edited value changes; the labels and the missing flag loaded from the
            // external info come back as they were.
            Assert.Equal(new[] { 1.75, 2.5, double.NaN }, values);
            Assert.Equal(new[] { "$1.50", "$2.50", "" }, labels);
            Assert.True(external.IsMissingsIncluded(0));
            local.GetTable(0, ref price, ref atts, ref tuples, ref values, ref labels);
            Assert.Equal(new[] { 1, 2 }, atts);
            Assert.Equal(new[] { 0.000001 }, values);
            Assert.True(local.IsTableEnabled(0));
        }

        [Fact]
        public void ConditionalPricingTable_FillsABlockPerCombinationOfTheOtherLevels()
        {
            var model = PricingModel();
            var vm = ConditionalPricingViewModel.Create(null, new ConditionalPriceInfo(), model, "Exercise", "Run", false);
            // Price depends on Brand and Size, and tuples are ordered Price, Brand, Size.
            var table = FreshTable(vm, model, 1, 0, 2);
            // Brand's 3 levels and N/A times Size's 2 and N/A, each with the 3 prices.
            Assert.Equal(4 * 3 * 3, table.ConditionalPriceRows.Count);
            // Price varies fastest, then Size, then Brand, with each N/A level last. Rows 0 to 2
            // are Brand 1 with Size 1, and row 3 starts Size 2. Row 33 begins block 11 = 3 × 3 +
            // 2, which is Brand's fourth choice (N/A, 0) with Size's third (N/A, 0).
            Assert.Equal(new[] { 1, 1, 1 }, table.GetTuples()[0]);
            Assert.Equal(new[] { 3, 1, 1 }, table.GetTuples()[2]);
            Assert.Equal(new[] { 1, 1, 2 }, table.GetTuples()[3]);
            Assert.Equal(new[] { 1, 0, 0 }, table.GetTuples()[33]);
            Assert.Equal("N/A", table.ConditionalPriceRows[35]["Size"]);
            // A fresh table has no values yet.
            Assert.All(table.GetValues(), v => Assert.True(double.IsNaN(v)));

            // A new table picks the first price attribute, Price at index 1, and starts with no
            // dependencies, so Accept is disabled.
            var added = ConditionalPricingTableViewModel.CreateNew(vm, model);
            Assert.Equal(1, added.PriceAttributeIdx);
            Assert.False(added.AcceptCommand.CanExecute(null));
            Assert.Equal("Choose at least one attribute the price depends on.", added.ErrorText);
            // DependentAttributes is indexed by attribute, so index 1 is Price itself and index 0
            // is Brand.
            added.DependentAttributes[1].IsChecked = true;
            Assert.Equal("The price attribute cannot depend on itself.", added.AcceptCommand.CanExecute(null) ? null : added.ErrorText);
            added.DependentAttributes[1].IsChecked = false;
            added.DependentAttributes[0].IsChecked = true;
            Assert.True(added.AcceptCommand.CanExecute(null));
            // Choosing dependencies in the new table leaves it not dirty.
            Assert.False(added.IsDirty);
        }

        [Fact]
        public void ConditionalPricingDialog_ChecksTheTablesBeforeSaving()
        {
            var model = PricingModel();
            var vm = ConditionalPricingViewModel.Create(null, new ConditionalPriceInfo(), model, "Exercise", "Run", false);
            Func<string> error = () => vm.CloseWindowSaveCommand.CanExecute(null) ? null : vm.ErrorText;
            // Price depends only on Size, which gives nine rows in three blocks of three.
            var table = FreshTable(vm, model, 1, 2);
            table.PricingTableName = "Price";
            // Rows: Size Small, Large and N/A, each with the prices $1, $2, $4.
            Assert.Equal("Table 'Price' must contain values if checked.", error());

            // The Small block rises 1, 2, 3, the Large block falls 6, 5, 4, and the N/A block
            // stays blank. Leaving every Displayed Text blank then breaks uniqueness in rows 1 to
            // 3.
            string[] values = { "1", "2", "3", "6", "5", "4", "", "", "" };
            for (int i = 0; i < 9; i++)
                table.ConditionalPriceRows[i]["Value"] = values[i];
            Assert.Equal("Table 'Price' must have unique values in the Displayed Text column when values have been specified for rows 1-3.", error());
            // Each filled value gets a matching $ text, and blank rows keep a blank text.
            for (int i = 0; i < 9; i++)
                table.ConditionalPriceRows[i]["Displayed Text"] = values[i] == "" ? "" : "$" + values[i];
            // The N/A rows are left out, so their blank values pass.
            Assert.Null(error());

            // A value in the N/A block passes while missing levels are off, because that block is
            // not checked. Turning them on makes 1, blank, blank neither monotone nor all blank.
            table.ConditionalPriceRows[6]["Value"] = "1";
            Assert.Null(error());
            table.UseMissingLevels = true;
            Assert.Equal("Table 'Price' must have ascending, descending, or all blank values in the Value column for rows 7-9.", error());
            table.ConditionalPriceRows[6]["Value"] = "";
            // Text without a value in the N/A block fails the other way round. Both are cleared
            // before missing levels are turned off again.
            table.ConditionalPriceRows[6]["Displayed Text"] = "x";
            Assert.Equal("Table 'Price' must have unique values in the Value column when Displayed Text has been specified for rows 7-9.", error());
            table.ConditionalPriceRows[6]["Displayed Text"] = "";
            table.UseMissingLevels = false;

            // 7 placed between 5 and 4 breaks the descending Large block.
            table.ConditionalPriceRows[4]["Value"] = "7";
            Assert.Equal("Table 'Price' must have ascending, descending, or all blank values in the Value column for rows 4-6.", error());
            table.ConditionalPriceRows[4]["Value"] = "5";

            // A second included table for Price conflicts with the first until it is unchecked.
            var second = FreshTable(vm, model, 1, 0);
            second.PricingTableName = "Price (2)";
            Assert.Equal("Attribute 'Price' has more than one table checked.  Please check only one table for this attribute.", error());
            second.IsIncluded = false;
            Assert.Null(error());

            // Size priced by Price, while Price is priced by Size, closes a loop that is reported
            // under the price attribute's name.
            var sizeByPrice = FreshTable(vm, model, 2, 1);
            sizeByPrice.PricingTableName = "Size";
            sizeByPrice.ConditionalPriceRows[0]["Value"] = "1";
            sizeByPrice.ConditionalPriceRows[0]["Displayed Text"] = "S";
            sizeByPrice.ConditionalPriceRows[1]["Value"] = "2";
            sizeByPrice.ConditionalPriceRows[1]["Displayed Text"] = "L";
            Assert.Equal("Circular on 'Price'.", error());
        }

        [Fact]
        public void ConditionalPricingDialog_SavesAValueWithAThousandsSeparator()
        {
            var model = PricingModel();
            var local = new ConditionalPriceInfo();
            var vm = ConditionalPricingViewModel.Create(null, local, model, "Exercise", "Run", false);
            var table = FreshTable(vm, model, 1, 2);
            // N1 in the current culture adds that culture's group separator, giving for example
            // 1,250.5 in en-US.
            string[] values = { "1", "2", 1250.5.ToString("N1", CultureInfo.CurrentCulture) };
            for (int i = 0; i < 3; i++)
            {
                table.ConditionalPriceRows[i]["Value"] = values[i];
                table.ConditionalPriceRows[i]["Displayed Text"] = "$" + values[i];
            }
            Assert.True(vm.CloseWindowSaveCommand.CanExecute(null), vm.ErrorText);
            // A new empty info is passed as the external side, so only the local table is written.
            vm.FromViewModel(new ConditionalPriceInfo(), local);

            int price = -1;
            int[] atts = null;
            int[][] tuples = null;
            double[] saved = null;
            string[] labels = null;
            local.GetTable(0, ref price, ref atts, ref tuples, ref saved, ref labels);
            // Only the Small block's three rows were filled, so just those are compared, and the
            // separator no longer appears in the parsed value.
            Assert.Equal(new[] { 1, 2, 1250.5 }, saved.Take(3));
        }

        [Fact]
        public void NettedSharesDialog_AddsAShareWithAUniqueLabel()
        {
            // The existing share names a product, Gone, that is not in the product list.
            var existing = new Dictionary<string, string[]> { { "My Netted Share", new[] { "A", "Gone" } } };
            var vm = new NettedSharesViewModel(new[] { "A", "B", "C" }, existing, false);
            // Gone is appended after the listed products and marked not valid.
            Assert.Equal(new[] { "A", "B", "C", "Gone" }, vm.NettedShareCollection[0].Products.Select(p => p.Label));
            Assert.False(vm.NettedShareCollection[0].Products[3].Valid);
            Assert.False(vm.IsDirty);

            Assert.True(vm.AddNettedShareCommand.CanExecute(null));
            // The new share's label is the default with (2) added, so it differs from the existing
            // name.
            vm.AddNettedShareCommand.Execute(null);
            var added = vm.NettedShareCollection[1];
            Assert.Equal("My Netted Share (2)", added.Label);
            Assert.True(vm.IsDirty);
            // Product indices 1 and 2 are B and C.
            added.Products[1].Checked = true;
            added.Products[2].Checked = true;

            Assert.True(vm.CloseWindowSaveCommand.CanExecute(null), vm.ErrorText);
            var result = vm.NettedShareVariables;
            // The saved first share still lists Gone.
            Assert.Equal(new[] { "A", "Gone" }, result["My Netted Share"]);
            Assert.Equal(new[] { "B", "C" }, result["My Netted Share (2)"]);
        }

        [Fact]
        public void NettedSharesDialog_ChecksProductsAndShares()
        {
            Func<NettedSharesViewModel, string> error = vm => vm.CloseWindowSaveCommand.CanExecute(null) ? null : vm.ErrorText;
            // With no products, or with duplicate product labels, Add is disabled and saving
            // fails; a read-only dialog fails with its own message.
            var none = new NettedSharesViewModel(new string[0], null, false);
            Assert.False(none.AddNettedShareCommand.CanExecute(null));
            Assert.Equal("There are no defined products.", error(none));
            var same = new NettedSharesViewModel(new[] { "A", "A" }, null, false);
            Assert.False(same.AddNettedShareCommand.CanExecute(null));
            Assert.Equal("Netted shares cannot be used when products have the same label.", error(same));
            Assert.Equal("Settings are read only.  Changes cannot be saved.", error(new NettedSharesViewModel(new[] { "A" }, null, true)));

            // B is in both shares, which fails the check even though Add stays available.
            var twice = new NettedSharesViewModel(new[] { "A", "B", "C" }, new Dictionary<string, string[]> { { "One", new[] { "A", "B" } }, { "Two", new[] { "B", "C" } } }, false);
            Assert.Equal("Two netted shares include the same product.", error(twice));
            Assert.True(twice.AddNettedShareCommand.CanExecute(null));
            // Index 1 is B, so Two keeps only C: the overlap goes, but the two-product rule now
            // fails.
            twice.NettedShareCollection[1].Products[1].Checked = false;
            Assert.Equal("A netted share must include at least two products.", error(twice));
            Assert.True(twice.AddNettedShareCommand.CanExecute(null));
            Assert.True(twice.IsDirty);
            // Renaming Two to One duplicates a label.
            twice.NettedShareCollection[1].Label = "One";
            Assert.Equal("Netted share labels must be unique.", error(twice));

            Assert.True(twice.RemoveNettedShareCommand.CanExecute(null));
            // Remove needs a selected share.
            twice.SelectedIndex = -1;
            Assert.False(twice.RemoveNettedShareCommand.CanExecute(null));
        }

        [Fact]
        public void ExcelSimulatorDialog_OffersTheRunsAsOneChoiceAndTheDemographics()
        {
            // Four demographic variables of three types feed the weighting and segmentation lists.
            var project = new ProjectViewModel(new[] { "HB", "Logit" }, new[]
            {
                new DemographicVariable { Label = "Weight", VariableType = VariableDataType.Float },
                new DemographicVariable { Label = "Region", VariableType = VariableDataType.Integer },
                new DemographicVariable { Label = "Name", VariableType = VariableDataType.Character },
                new DemographicVariable { Label = "Age", VariableType = VariableDataType.Integer },
            });
            var vm = new CreateExcelSimulatorViewModel(project);
            // Closed without Create, the dialog reads as cancelled.
            Assert.False(vm.Success);
            // The first run starts selected, and checking another unchecks it, as in a radio
            // group.
            Assert.Equal("HB", vm.SelectedUtilityRun);
            vm.UtilityRuns[1].IsChecked = true;
            Assert.False(vm.UtilityRuns[0].IsChecked);
            Assert.Equal("Logit", vm.SelectedUtilityRun);

            // The test expects weighting to offer No weighting plus the Float variable, and
            // segmentation only the Integer variables; the Character variable appears in neither.
            Assert.Equal(new[] { "No weighting", "Weight" }, vm.WeightingVariables);
            Assert.Equal("No weighting", vm.SelectedWeightingVariable);
            Assert.Equal(new[] { "Region", "Age" }, vm.SegmentationVariables.Select(s => s.Label));
            vm.SegmentationVariables[0].IsChecked = true;
            vm.SegmentationVariables[1].IsChecked = true;
            Assert.Equal(new[] { "Region", "Age" }, vm.SelectedSegmentationVariables);
            Assert.Equal(new[] { "Randomized First Choice" }, vm.SimulationMethods);
            Assert.True(vm.CreateCommand.CanExecute(null));

            // Unchecking the only checked run leaves none selected, which disables Create.
            vm.UtilityRuns[1].IsChecked = false;
            Assert.False(vm.CreateCommand.CanExecute(null));
            Assert.Equal("At least one utility run must be selected.", vm.ErrorText);

            // With no demographics, segmentation is empty and weighting is null.
            var plain = new CreateExcelSimulatorViewModel(new ProjectViewModel(new[] { "HB" }, new DemographicVariable[0]));
            Assert.Empty(plain.SelectedSegmentationVariables);
            Assert.Null(plain.WeightingVariables);
        }
    }
}
