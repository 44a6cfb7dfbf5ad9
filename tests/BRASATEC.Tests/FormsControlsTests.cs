/*
 * Exercises the custom WinForms controls inside a shown form. It drives them through their public
 * properties and, where a real click is needed, by invoking protected mouse or click handlers
 * through reflection. Each test builds its controls, hosts them with Host and disposes the form
 * through using. The assertions cover sibling exclusion in radio-style containers, enabling and
 * folding of panels, and collapsing and restoring sizes. They also cover hit-testing of header
 * glyphs, list boxes with disabled, radio and multi-option items, and painting every control to a
 * bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using BRASATEC.Forms.Controls;
using Xunit;

namespace BRASATEC.Tests
{
    public class FormsControlsTests
    {
        /// <summary>
        /// Sends a left button press to the control at a point, as the window does on a click.
        /// </summary>
        internal static void Press(Control control, int x, int y, string method = "OnMouseDown")
        {
            // The handler is looked up by name on Control, and MethodInfo.Invoke dispatches
            // virtually. Any override on the control therefore receives a left-button,
            // single-click event at client point (x, y).
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        private static Form Host(params Control[] controls)
        {
            // Showing the form creates the window handles, so layout and painting run as they
            // would on screen. Disposing the returned form also disposes the controls it hosts.
            Form form = new Form();
            form.Controls.AddRange(controls);
            form.Show();
            return form;
        }

        [Fact]
        public void RadioGroupBox_CheckingOneUnchecksItsSiblings()
        {
            var first = new RadioGroupBox { Text = "First" };
            var second = new RadioGroupBox { Text = "Second" };
            using (Host(first, second))
            {
                // Both boxes share the form as their parent, so checking the second is expected to
                // clear the first while leaving its own text intact.
                first.Checked = true;
                second.Checked = true;
                Assert.False(first.Checked);
                Assert.True(second.Checked);
                Assert.Equal("Second", second.Text);
            }
        }

        [Fact]
        public void RadioPanel_UnchecksSiblingsAndRestoresEachChildsEnabledState()
        {
            var first = new RadioPanel();
            var second = new RadioPanel();
            // One child starts enabled and one disabled, so the test can check that re-checking
            // the panel brings back each child's own state rather than enabling them all.
            var kept = new TextBox { Name = "kept" };
            var off = new TextBox { Name = "off", Enabled = false };
            first.Controls.AddRange(new Control[] { kept, off });
            using (Host(first, second))
            {
                first.Checked = true;
                Assert.True(kept.Enabled);
                // off is set disabled again after the panel was checked, so the state the panel
                // sees before it is unchecked is disabled.
                off.Enabled = false;
                second.Checked = true;
                Assert.False(first.Checked);
                Assert.False(kept.Enabled);
                // Re-checking the first panel re-enables kept but leaves off disabled, which is
                // the state each had before the panel was unchecked.
                first.Checked = true;
                Assert.False(second.Checked);
                Assert.True(kept.Enabled);
                Assert.False(off.Enabled);

                // A centred header text is laid out and painted like the others.
                second.HeaderTextAlignment = System.Windows.Forms.VisualStyles.ContentAlignment.Center;
                second.Refresh();
            }
        }

        [Fact]
        public void CheckBoxPanel_CheckedEnablesChildrenAndAClickOnTheBoxToggles()
        {
            var panel = new CheckBoxPanel { Text = "Options" };
            var child = new TextBox();
            panel.Controls.Add(child);
            int changes = 0;
            panel.CheckedChanged += (s, e) => changes++;
            using (Host(panel))
            {
                // The changes counter ends at 1 after both this assignment and the click, so only
                // the click raised CheckedChanged.
                panel.Checked = false;
                Assert.False(child.Enabled);
                // The point (5, 5) lies on the header's check box, so the press toggles Checked to
                // true and enables the child.
                Press(panel, 5, 5);
                Assert.True(panel.Checked);
                Assert.True(child.Enabled);
                Assert.Equal(1, changes);

                // Refresh forces the header to lay out and paint with centre alignment; this step
                // passes if nothing throws.
                panel.HeaderTextAlignment = System.Windows.Forms.VisualStyles.ContentAlignment.Center;
                panel.Refresh();
            }
        }

        [Fact]
        public void Panels_ClosedFoldsToTheHeaderAndReportsTheSignedChange()
        {
            var panels = new Control[] { new CheckBoxPanel(), new GroupPanel(), new RadioPanel() };
            using (Host(panels))
            {
                foreach (Control panel in panels)
                {
                    var changes = new List<int>();
                    var child = new Label();
                    panel.Controls.Add(child);
                    // dynamic lets a single loop set Closed and attach HeightChanged on each of
                    // the three panel types.
                    dynamic p = panel;
                    p.HeightChanged += new HeightChangedHandler((s, d) => changes.Add(d));
                    p.Closed = true;
                    // Closing folds the panel to 20 px and hides the child, and reopening gives
                    // 200 px. The handler therefore receives −180 and then +180, the signed change
                    // in height.
                    Assert.Equal(20, panel.Height);
                    Assert.False(child.Visible);
                    p.Closed = false;
                    Assert.Equal(200, panel.Height);
                    Assert.Equal(new[] { -180, 180 }, changes);
                }
            }
        }

        [Fact]
        public void CollapsibleGroupBox_CollapsesToTheStripAndRestoresItsSize()
        {
            var box = new CollapsibleGroupBox { Text = "Box" };
            box.Size = new Size(300, 150);
            var child = new Button();
            box.Controls.Add(child);
            var events = new List<bool>();
            box.CollapseBoxClickedEvent += (s, c) => events.Add(c);
            using (Host(box))
            {
                // A mouse-up at (10, 5) lands on the collapse box in the top strip. The event
                // argument carries the new collapsed state: true here, and false on the later
                // restore.
                Press(box, 10, 5, "OnMouseUp");
                Assert.True(box.IsCollapsed);
                Assert.Equal(box.CollapsedHeight, box.Height);
                Assert.False(child.Visible);
                // Expanding brings back the 300 × 150 size recorded before collapsing.
                box.IsCollapsed = false;
                Assert.Equal(new Size(300, 150), box.Size);
                Assert.True(child.Visible);
                Assert.Equal(new[] { true, false }, events);

                // A height set by other means than Size comes back too.
                box.Height = 180;
                // After the direct Height change, collapsing and expanding must give back 300 ×
                // 180, not the earlier 150.
                box.IsCollapsed = true;
                box.IsCollapsed = false;
                Assert.Equal(new Size(300, 180), box.Size);
            }
        }

        [Fact]
        public void GroupPanel_RaisesHelpRequestedFromItsHelpGlyph()
        {
            var panel = new GroupPanel();
            Point? asked = null;
            panel.HelpRequested += (s, e) => asked = e.MousePos;
            using (Host(panel))
            {
                // The help glyph sits 24 px left of the close glyph at the right of the header.
                int x = panel.ClientSize.Width - 16 - 8 - SystemInformation.VerticalScrollBarWidth - 24 + 4;
                Press(panel, x, 6);
                Assert.Equal(new Point(x, 6), asked);
                Assert.False(panel.Closed);
            }
        }

        [Fact]
        public void CheckedListBox_LeavesDisabledItemsUnchanged()
        {
            var list = new BRASATEC.Forms.Controls.CheckedListBox();
            list.Items.AddRange(new object[] { "a", "b", "c" });
            using (Host(list))
            {
                // Index 1 is disabled, so checking it leaves it unchecked while index 0 takes its
                // check.
                list.DisabledItems = new[] { 1 };
                list.SetItemChecked(0, true);
                list.SetItemChecked(1, true);
                Assert.True(list.GetItemChecked(0));
                Assert.False(list.GetItemChecked(1));

                // An empty list is drawn with index -1.
                list.Items.Clear();
                // OnDrawItem is invoked directly on a scratch 10 × 10 bitmap with no items
                // present; this step passes if nothing throws.
                using (var bitmap = new Bitmap(10, 10))
                using (var graphics = Graphics.FromImage(bitmap))
                    typeof(BRASATEC.Forms.Controls.CheckedListBox).GetMethod("OnDrawItem", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(list, new object[] { new DrawItemEventArgs(graphics, list.Font, new Rectangle(0, 0, 10, 10), -1, DrawItemState.None) });
            }
        }

        [Fact]
        public void MultiOptionListBox_SelectsOneVariableWithItsCategories()
        {
            var list = new MultiOptionListBox();
            using (Host(list))
            {
                // The test reads items in the order they were added: index 0 is Age's radio and 1
                // to 2 its categories, then index 3 is Region's radio and 4 to 6 its categories.
                // Variables are addressed by the ids 7 and 9, not by position.
                list.AddVariable(7, "Age", "young", "old");
                list.AddVariable(9, "Region", "north", "south", "west");
                int changes = 0;
                list.SelectionChanged += (s, e) => changes++;

                // Selecting variable 9 with true checks all three of its categories.
                list.SetSelectedVariable(9, true);
                int var = -1;
                bool[] cats = null;
                list.GetSelectedVariable(ref var, ref cats);
                Assert.Equal(9, var);
                Assert.Equal(new[] { true, true, true }, cats);

                // A category of the other variable checks its radio, which checks its categories
                // and clears the other variable.
                list.SetItemChecked(2, true);
                // Index 2 is Age's second category, so Age becomes the selected variable and
                // Region's radio at index 3 is cleared.
                list.GetSelectedVariable(ref var, ref cats);
                Assert.Equal(7, var);
                Assert.Equal(new[] { true, true }, cats);
                Assert.False(list.GetItemChecked(3));

                // The checked radio stays checked when it is clicked again.
                list.SetItemChecked(0, false);
                Assert.True(list.GetItemChecked(0));

                // After this call, the first of Region's categories is unchecked and the other two
                // stay checked.
                list.SetSelectedVariable(9, false, true);
                list.GetSelectedVariable(ref var, ref cats);
                Assert.Equal(new[] { false, true, true }, cats);

                // A variable that was never added changes nothing.
                list.SetSelectedVariable(5, true);
                // Id 5 was never added, so neither call moves the selection away from Region or
                // changes its categories.
                list.SetSelectedVariable(5, false, false);
                list.GetSelectedVariable(ref var, ref cats);
                Assert.Equal(9, var);
                Assert.Equal(new[] { false, true, true }, cats);
            }
        }

        [Fact]
        public void RadioListBox_AClickOnTheBulletChecksTheItemAndRaisesTheEvent()
        {
            var list = new RadioListBox();
            list.Items.AddRange(new object[] { "one", "two" });
            int raised = 0;
            list.SelectedIndexChanged += (s, e) => raised++;
            using (Host(list))
            {
                // No item is selected until the first click.
                Assert.Equal(-1, list.SelectedIndex);
                Rectangle item = list.GetItemRectangle(1);
                // x = 2 sits on the bullet at the left edge of item 1's row, two pixels below its
                // top.
                Press(list, 2, item.Top + 2);
                Assert.Equal(1, list.SelectedIndex);
                Assert.Equal(1, raised);

                // Items of any type show their DisplayMember.
                list.Items.Clear();
                list.DisplayMember = "Name";
                // An anonymous object has only the Name property, so its text comes from
                // DisplayMember; the draw passes if nothing throws.
                list.Items.Add(new { Name = "named" });
                using (var bitmap = new Bitmap(list.Width, list.Height))
                    list.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            }
        }

        [Fact]
        public void RestoreContainer_RaisesRestoreClickedFromItsButton()
        {
            var container = new RestoreContainer();
            int clicked = 0;
            container.RestoreClicked += (s, e) => clicked++;
            using (Host(container))
            {
                // The container's second panel holds the restore button as its first child, and
                // invoking its protected OnClick acts as a user click.
                Control button = container.Panel2.Controls[0];
                Assert.IsType<RestoreButton>(button);
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(button, new object[] { EventArgs.Empty });
                Assert.Equal(1, clicked);
                // The split is expected to be horizontal.
                Assert.Equal(Orientation.Horizontal, container.Orientation);
            }
        }

        [Fact]
        public void AutoWrapLabel_HeightFollowsTheWrappedText()
        {
            var label = new AutoWrapLabel { Width = 60, Text = "one" };
            using (Host(label))
            {
                // oneLine is the height for a single word that fits within 60 px.
                int oneLine = label.Height;
                label.Text = "one two three four five six seven eight nine ten";
                // Ten words at width 60 must wrap to more than two lines. Shortening the text then
                // shrinks the label back while the width stays fixed.
                Assert.True(label.Height > 2 * oneLine);
                label.Text = "one";
                Assert.Equal(oneLine, label.Height);
                Assert.Equal(60, label.Width);
            }
        }

        [Fact]
        public void EveryControl_PaintsWithItsResources()
        {
            // Each control is set up so its less common paint paths run. That means a GroupPanel
            // with a help handler, lists holding an item, a CheckBoxPanel painting its header, and
            // a CollapsibleGroupBox both expanded and collapsed without its box.
            var help = new GroupPanel();
            help.HelpRequested += (s, e) => { };
            var multi = new MultiOptionListBox();
            multi.AddVariable(0, "Var", "cat");
            var listed = new BRASATEC.Forms.Controls.CheckedListBox();
            listed.Items.Add("x");
            var radios = new RadioListBox();
            radios.Items.Add("x");
            var collapsed = new CollapsibleGroupBox { DrawBox = false, IsCollapsed = true };
            var controls = new Control[] { new AutoWrapLabel { Text = "label" }, new RadioGroupBox(), new CheckBoxPanel { PaintHeader = true },
                listed, new CollapsibleGroupBox(), collapsed, help, multi, radios, new RadioPanel(), new RestoreContainer(), new RestoreButton() };
            using (Host(controls))
            {
                foreach (Control c in controls)
                {
                    // Bitmap needs a width and height of at least 1, so a control with no size
                    // still gets a 1 × 1 target. The test passes if every control draws without
                    // throwing.
                    using (var bitmap = new Bitmap(Math.Max(1, c.Width), Math.Max(1, c.Height)))
                        c.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
                }
            }
        }
    }
}
