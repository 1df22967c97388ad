using System.Drawing;
using System.Windows.Forms;
using common.Custom_contols;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The behaviour callers rely on in common's WinForms controls.
    /// </summary>
    public class ControlsTests
    {
        /// <summary>
        /// Lets a test click the list the way the mouse does.
        /// </summary>
        private class ClickableListView : ListView_BelrirelStyle
        {
            /// <summary>
            /// OnMouseClick is called directly at the centre of the sub-item's bounds; the bounds
            /// come from the real layout, so the list must be shown first.
            /// </summary>
            public void ClickSubItem(int row, string subItemName)
            {
                Rectangle bounds = Items[row].SubItems[subItemName].Bounds;
                OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0));
            }
        }

        [Fact]
        public void RowsAreAddedAndUpdatedWithTheirActiveFlagAndMode()
        {
            ListView_BelrirelStyle list = new ListView_BelrirelStyle { Size = new Size(400, 200) };
            int raised = 0;
            list.ItemChecked += (sender, e) => raised++;

            // A lower-case mode letter is stored upper-case: "d" reads back as "D".
            Assert.Equal(0, list.addItem(true, "Crysis", "d"));
            Assert.Equal(1, list.addItem(false, "Racer", "I"));
            Assert.True(list.GetItemChecked("Crysis"));
            Assert.Equal("D", list.GetItemMode(0));
            Assert.False(list.GetItemChecked("Racer"));
            Assert.Equal("I", list.GetItemMode("Racer"));

            // UpdateItem renames the row and returns its index; the old name then gives -1.
            Assert.Equal(1, list.UpdateItem("Racer", true, "Racer Pro", "D"));
            list.SetItemChecked(0, false);

            Assert.Equal(-1, list.IndexOf("Racer"));
            Assert.True(list.GetItemChecked("Racer Pro"));
            Assert.Equal("D", list.GetItemMode("Racer Pro"));
            Assert.False(list.GetItemChecked(0));
            // Setting values in code raises no ItemChecked; only clicks do.
            Assert.Equal(0, raised);
        }

        [Fact]
        public void HyperformanceRowsKeepTheirOwnCheckbox()
        {
            ListView_BelrirelStyle_HP list = new ListView_BelrirelStyle_HP { Size = new Size(400, 200) };
            list.addItem(true, "Crysis", "D", true, true);
            list.addItem(true, "Racer", "I", false, true);

            list.UpdateItem("Crysis", true, "Crysis", "I", false);

            Assert.False(list.GetItemHPChecked("Crysis"));
            Assert.Equal("I", list.GetItemMode("Crysis"));
            Assert.False(list.GetItemHPChecked(1));
            Assert.True(list.GetItemChecked("Racer"));
        }

        [Fact]
        public void ClickingARowsCheckboxOrModeChangesOnlyThatRowAndTellsTheCaller()
        {
            using (Form form = new Form())
            {
                ClickableListView list = new ClickableListView { Size = new Size(400, 200) };
                form.Controls.Add(list);
                list.addItem(true, "Crysis", "D");
                list.addItem(true, "Racer", "D");
                form.Show();
                int raised = 0;
                // Subscribed after the rows are added and shown, so only the two clicks count.
                list.ItemChecked += (sender, e) => raised++;

                list.ClickSubItem(1, "rb2");
                list.ClickSubItem(0, "cb1");

                Assert.Equal("I", list.GetItemMode("Racer"));
                Assert.Equal("D", list.GetItemMode("Crysis"));
                Assert.False(list.GetItemChecked("Crysis"));
                Assert.True(list.GetItemChecked("Racer"));
                Assert.Equal(2, raised);
            }
        }

        [Fact]
        public void CheckBoxCanBeSetWithoutRaisingItsEvent()
        {
            CheckBox_BelrirelStyle box = new CheckBox_BelrirelStyle();
            int raised = 0;
            // The same handler is added twice, yet raised ends at 1: setting false fires it once
            // and SetCheckedWithoutEvent not at all.
            System.EventHandler handler = (sender, e) => raised++;
            box.CheckedChanged += handler;
            box.CheckedChanged += handler;

            box.SetCheckedWithoutEvent(true);
            box.Checked = false;

            Assert.Equal(1, raised);
            Assert.False(box.Checked);
        }
    }
}
