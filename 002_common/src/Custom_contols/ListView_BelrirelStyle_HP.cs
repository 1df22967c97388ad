/*
 * Shows the same owner-drawn list as ListView_BelrirelStyle with a fifth custom cell per row: a
 * second checkbox, cb2, for the hyperformance state. cb2 appears in a sixth column only when the
 * first addItem call passes hpIsEnabled. Rows are built by addItem, found by Name through IndexOf,
 * and read or rewritten through the getters and UpdateItem, which also carry cb2. A click toggles
 * any checkbox cell, including cb2, or picks a radio within its row, then raises the base
 * ItemChecked. LocalEventHandler forwards that to the replacing ItemChecked subscribers unless
 * bThrowItemChecked is false. Row Tags are a shared repaint flag set by OnMouseMove and
 * OnMouseClick and cleared by OnInvalidated.
 */
using common;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace common.Custom_contols
{
    /// <summary>
    /// Owner-drawn ListView like ListView_BelrirelStyle with an additional checkbox
    /// subitem ("cb2") per row for the hyperformance state.
    /// </summary>
    public class ListView_BelrirelStyle_HP : ListView
    {
        /// <summary>
        /// Cleared by addItem only around Items.Add; while false, LocalEventHandler forwards
        /// nothing.
        /// </summary>
        private bool bThrowItemChecked;
        /// <summary>
        /// Holds the handlers added through the replacing ItemChecked event.
        /// </summary>
        private ItemCheckedEventHandler ItemCheckedLocal;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Returns -1 when no row is selected, otherwise the single selected index.
        /// </summary>
        public int SelectedIndex
        {
            get { return SelectedIndices.Count > 0 ? SelectedIndices[0] : -1; }
            set
            {
                // A valid index selects that row. Any other value on a non-empty list selects and
                // then deselects row 0, so no row ends up selected.
                if (0 <= value && value < Items.Count)
                {
                    Items[value].Selected = true;
                }
                else if (Items.Count > 0)
                {
                    Items[0].Selected = true;
                    Items[0].Selected = false;
                }
            }
        }

        /// <summary>
        /// The setter matches rows with Equals; an item not in the list, or null, changes nothing.
        /// </summary>
        public ListViewItem SelectedItem
        {
            get { return SelectedItems.Count > 0 ? SelectedItems[0] : null; }
            set
            {
                foreach (ListViewItem item in Items)
                {
                    if (item.Equals(value))
                    {
                        item.Selected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Background colours used for the selected row when enabled and when disabled.
        /// </summary>
        protected Color selectedColor         = SystemColors.Highlight;
        protected Color selectedColorDisabled = System.Drawing.Color.LightGray;

        public ListView_BelrirelStyle_HP()
        {
            InitializeComponent();

            // The control subscribes to its own base ItemChecked so that the replacing event can
            // apply the bThrowItemChecked filter.
            bThrowItemChecked = true;
            base.ItemChecked += new ItemCheckedEventHandler(this.LocalEventHandler);

            // Touching Handle here creates the window handle before the view settings below.
            HideHorizontalScrollBar();

            this.DoubleBuffered = true;
            this.View               = View.Details;
            this.FullRowSelect      = true;
            // With OwnerDraw on, the three OnDraw overrides below paint headers, rows and cells.
            this.OwnerDraw          = true;
            this.AllowColumnReorder = false;
            this.MultiSelect        = false;
            this.HeaderStyle        = ColumnHeaderStyle.Nonclickable;
            this.UseCompatibleStateImageBehavior = false;
        }

        public int addItem(bool active, string gameName, string activeMode, bool isHyperformanceActive, bool hpIsEnabled)
        {
            // "D" in either case checks rb1; every other value checks rb2.
            bool modeIsDly = (activeMode.ToLowerInvariant() == "d");

            // hpIsEnabled is read only on this first call; later calls ignore it because the
            // columns already exist.
            if (Columns.Count == 0)
            {
                addColumns(hpIsEnabled);
            }

            // SubItems[0] is the empty item text under column 0, so the cells are at indices 1 to
            // 5: cb1, game, rb1, rb2, cb2.
            ListViewItem lvi = new ListViewItem();

            ListViewSubItem_CheckBox cb1 = new ListViewSubItem_CheckBox(active);
            cb1.Name = "cb1";
            lvi.SubItems.Add(cb1);

            ListViewItem.ListViewSubItem game = new ListViewItem.ListViewSubItem(lvi, gameName);
            game.Name = "game";
            lvi.SubItems.Add(game);

            ListViewSubItem_RadioButton rb1 = new ListViewSubItem_RadioButton(modeIsDly);
            rb1.Name = "rb1";
            lvi.SubItems.Add(rb1);

            ListViewSubItem_RadioButton rb2 = new ListViewSubItem_RadioButton(!modeIsDly);
            rb2.Name = "rb2";
            lvi.SubItems.Add(rb2);

            // cb2 is always created. Without column 5 it is not shown, yet GetItemHPChecked still
            // reads it and UpdateItem still sets it.
            ListViewSubItem_CheckBox cb2 = new ListViewSubItem_CheckBox(isHyperformanceActive);
            cb2.Name = "cb2";
            lvi.SubItems.Add(cb2);

            // This Name is what IndexOf matches; it is not checked for duplicates.
            lvi.Name = gameName;

            // Base ItemChecked notifications raised during insertion are swallowed by
            // LocalEventHandler.
            bThrowItemChecked = false;
            Items.Add(lvi);
            bThrowItemChecked = true;

            return lvi.Index;
        }

        private void addColumns(bool hpIsEnabled)
        {
            // Checkbox and radio columns are their image width plus 8 pixels.
            int vertScrollbarWidth = SystemInformation.VerticalScrollBarWidth;
            int checkMarkSize      = ListViewSubItem_CheckBox.imageWidth + 8;
            int radioButtonSize    = ListViewSubItem_RadioButton.imageWidth + 8;

            // The 1-pixel column 0 hides the item's own text column.
            Columns.Add("null");
            Columns[0].Width = 1;

            Columns.Add(" ");
            Columns[1].Width = checkMarkSize;

            // For example, with Width 300, both image widths 16 (24-pixel columns) and a 17-pixel
            // scrollbar, the name column gets 300 - 24 - 24 - 24 - 24 - 8 - 17 + 3 = 182. The HP
            // width is taken off before the hpIsEnabled check.
            Columns.Add("Application name:");

            // Reserve space on the right for the two radio columns and the HP checkbox column.
            Columns[2].Width = (Width - checkMarkSize - radioButtonSize - radioButtonSize - checkMarkSize - 8 - vertScrollbarWidth + 3);

            Columns.Add("D");
            Columns[3].Width = radioButtonSize;

            Columns.Add("I");
            Columns[4].Width = radioButtonSize;

            // Column 5 exists only when hpIsEnabled is true; otherwise cb2 has no column to be
            // drawn in.
            if (hpIsEnabled)
            {
                Columns.Add("HP ");
                Columns[5].Width = checkMarkSize;
            }
        }

        /// <summary>
        /// Invalidates a row once when the pointer reaches it; the Tag suppresses further
        /// invalidation until OnInvalidated clears it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            ListViewItem item = this.GetItemAt(e.X, e.Y);
            if (null != item && item.Tag == null)
            {
                Invalidate(item.Bounds);
                // The Tag is assigned after Invalidate, because the invalidation clears all Tags
                // through OnInvalidated.
                item.Tag = "tagged";
            }

            base.OnMouseMove(e);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            // Column headers use the default drawing.
            e.DrawDefault = true;
        }

        /// <summary>
        /// Fills the row background only when it is selected or the control is disabled; cell
        /// content is left to OnDrawSubItem.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            if (e.Item.Selected)
            {
                SolidBrush solidBrush = new SolidBrush((this.Enabled) ? selectedColor : selectedColorDisabled);
                e.Graphics.FillRectangle(solidBrush, e.Bounds);
                solidBrush.Dispose();
            }
            else if (!this.Enabled)
            {
                SolidBrush solidBrush = new SolidBrush(Color.LightGray);
                e.Graphics.FillRectangle(solidBrush, e.Bounds);
                solidBrush.Dispose();
            }
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            // cb1, cb2, rb1 and rb2 get this plain background even on the selected row.
            Color backgroundColor = (this.Enabled) ? Color.White : Color.LightGray;

            if (e.SubItem is ListViewSubItem_CheckBox)
            {
                ((ListViewSubItem_CheckBox)e.SubItem).drawSubItem(e.Graphics, backgroundColor);
            }
            else if (e.SubItem is ListViewSubItem_RadioButton)
            {
                ((ListViewSubItem_RadioButton)e.SubItem).drawSubItem(e.Graphics, backgroundColor);
            }
            else
            {
                // Only text cells follow selection: white text on the highlight when selected,
                // black otherwise, and gray text whenever disabled.
                if (Items[e.ItemIndex].Selected)
                {
                    backgroundColor = (this.Enabled) ? selectedColor : selectedColorDisabled;
                    Color foreColor = (this.Enabled) ? Color.White : SystemColors.GrayText;
                    TextRenderer.DrawText(e.Graphics, e.SubItem.Text, this.Font, new Point(e.Bounds.X, e.Bounds.Y), foreColor, backgroundColor);
                }
                else
                {
                    Color foreColor = (this.Enabled) ? Color.Black : SystemColors.GrayText;
                    TextRenderer.DrawText(e.Graphics, e.SubItem.Text, this.Font, new Point(e.Bounds.X, e.Bounds.Y), foreColor);
                }
            }
        }

        /// <summary>Clears the per-row MouseMove invalidation tag when the control is invalidated.</summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            // Besides clearing the tags, each invalidation re-applies the scrollbar setting.
            foreach (ListViewItem item in Items)
            {
                if (item == null)
                {
                    return;
                }
                item.Tag = null;
            }

            HideHorizontalScrollBar();
            base.OnInvalidated(e);
        }

        /// <summary>
        /// Clicking a checkbox subitem toggles it and fires OnItemChecked; clicking a radio
        /// subitem selects it (deselects its siblings within the row) and again fires OnItemChecked.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            bool toggled = false;

            // The row and the cell under the pointer come from two HitTest calls at the same
            // point.
            ListViewItem lvi = this.HitTest(e.X, e.Y).Item;
            ListViewItem.ListViewSubItem subItem = this.HitTest(e.X, e.Y).SubItem;

            if ((null != subItem) && (this.Enabled) && subItem != null)
            {
                if (subItem is ListViewSubItem_CheckBox)
                {
                    ((ListViewSubItem_CheckBox)subItem).Checked = !((ListViewSubItem_CheckBox)subItem).Checked;
                    // The repaint shows the toggled image, and the Tag stops the next mouse move
                    // from repainting again. This path also serves cb2.
                    Invalidate(lvi.Bounds);
                    lvi.Tag = "tagged";
                    toggled = true;
                }
                else if (subItem is ListViewSubItem_RadioButton)
                {
                    ((ListViewSubItem_RadioButton)subItem).Checked = true;

                    foreach (ListViewItem.ListViewSubItem ss in lvi.SubItems)
                    {
                        if (ss is ListViewSubItem_RadioButton && (ss != subItem))
                        {
                            ((ListViewSubItem_RadioButton)ss).Checked = false;
                        }
                    }

                    Invalidate(lvi.Bounds);
                    lvi.Tag = "tagged";
                    toggled = true;
                }
            }

            // Base click handling runs first, and only then does ItemChecked fire for the clicked
            // row. Subscribers cannot tell from the arguments whether cb1, cb2 or a radio changed.
            base.OnMouseClick(e);

            if (toggled)
            {
                ItemCheckedEventArgs iCEA = new ItemCheckedEventArgs(lvi);
                OnItemChecked(iCEA);
            }
        }

        /// <summary>
        /// Replaces the base event; add removes the handler first, so a handler is never registered
        /// twice through here.
        /// </summary>
        public new event ItemCheckedEventHandler ItemChecked
        {
            add
            {
                this.ItemCheckedLocal -= value;
                this.ItemCheckedLocal += value;
            }
            remove
            {
                this.ItemCheckedLocal -= value;
            }
        }

        /// <summary>
        /// Raising the base event here reaches subscribers only via LocalEventHandler.
        /// </summary>
        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
        }

        /// <summary>
        /// Passes sender and arguments through unchanged; it is skipped when forwarding is off or
        /// there are no subscribers.
        /// </summary>
        public void LocalEventHandler(object sender, ItemCheckedEventArgs e)
        {
            if (bThrowItemChecked && ItemCheckedLocal != null)
            {
                ItemCheckedLocal(sender, e);
            }
        }

        /// <summary>
        /// Resizing is refused: the drag is cancelled and the current width kept.
        /// </summary>
        protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e)
        {
            e.Cancel = true;
            e.NewWidth = Columns[e.ColumnIndex].Width;
        }

        /// <summary>
        /// Without the base call, EnabledChanged is not raised from here.
        /// </summary>
        protected override void OnEnabledChanged(System.EventArgs e)
        {
        }

        /// <summary>Reverse lookup by row.Name; -1 if not found.</summary>
        public int IndexOf(string name)
        {
            // Names compare exactly and case-sensitively; the first match is returned.
            foreach (ListViewItem lvi in Items)
            {
                if (lvi.Name == name)
                {
                    return lvi.Index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Programmatically set the checkbox state of an item by index, matching
        /// System.Windows.Forms.ListViewItem.Checked = bool semantics. Column 1
        /// (ListViewSubItem_CheckBox named "cb1") is the checkbox column.
        /// </summary>
        public void SetItemChecked(int itemIndex, bool isChecked)
        {
            // Affects cb1 only; no method but UpdateItem changes cb2. An out-of-range index throws
            // from Items.
            ListViewItem lvi = Items[itemIndex];
            if (lvi != null)
            {
                ListViewSubItem_CheckBox cb = (ListViewSubItem_CheckBox)lvi.SubItems["cb1"];
                cb.Checked = isChecked;
            }
        }

        public bool GetItemChecked(int itemIndex)
        {
            // Reads cb1; Items throws for an index out of range.
            ListViewItem lvi = Items[itemIndex];
            if (lvi != null)
            {
                ListViewSubItem_CheckBox cb = (ListViewSubItem_CheckBox)lvi.SubItems["cb1"];
                return cb.Checked;
            }
            return false;
        }

        public bool GetItemChecked(string itemName)
        {
            int i = IndexOf(itemName);
            // The && skips the index lookup when the name is unknown and returns false.
            return ((-1 != i) && GetItemChecked(i));
        }

        /// <summary>
        /// Hyperformance-checkbox state for an item by index.
        /// </summary>
        public bool GetItemHPChecked(int itemIndex)
        {
            // cb2 is read even when column 5 was never added.
            ListViewItem lvi = Items[itemIndex];
            if (lvi != null)
            {
                ListViewSubItem_CheckBox cb = (ListViewSubItem_CheckBox)lvi.SubItems["cb2"];
                return cb.Checked;
            }
            return false;
        }

        public bool GetItemHPChecked(string itemName)
        {
            int i = IndexOf(itemName);
            // Returns false for an unknown name.
            return ((-1 != i) && GetItemHPChecked(i));
        }

        /// <summary>
        /// Returns "D" if the item has the D radio selected, otherwise returns "I".
        /// </summary>
        public string GetItemMode(int itemIndex)
        {
            ListViewItem lvi = Items[itemIndex];
            if (lvi != null)
            {
                // Only rb1 decides the result: "I" whenever rb1 is unchecked.
                ListViewSubItem_RadioButton rb = (ListViewSubItem_RadioButton)lvi.SubItems["rb1"];
                return (rb.Checked) ? "D" : "I";
            }
            return "D";
        }

        public string GetItemMode(string itemName)
        {
            int i = IndexOf(itemName);
            // Unknown names return "D".
            return (-1 != i) ? GetItemMode(i) : "D";
        }

        /// <summary>
        /// Returns the index of the matched item, -1 when no row has the name.
        /// </summary>
        public int UpdateItem(string oldName, bool newChecked, string newName, string newMode, bool newIsHyperformanceChecked)
        {
            // Finds the row by its current name; afterwards it is found under newName.
            int index = IndexOf(oldName);
            if (-1 != index)
            {
                UpdateItem(Items[index], newChecked, newName, newMode, newIsHyperformanceChecked);
            }
            return index;
        }

        public void UpdateItem(ListViewItem item, bool newChecked, string newName, string newMode, bool newIsHyperformanceChecked)
        {
            ((ListViewSubItem_CheckBox)item.SubItems["cb1"]).Checked = newChecked;

            // "D" in any case selects rb1 and clears rb2; any other string does the reverse. A
            // null mode throws.
            if (newMode.ToUpperInvariant() == "D")
            {
                ((ListViewSubItem_RadioButton)item.SubItems["rb1"]).Checked = true;
                ((ListViewSubItem_RadioButton)item.SubItems["rb2"]).Checked = false;
            }
            else
            {
                ((ListViewSubItem_RadioButton)item.SubItems["rb1"]).Checked = false;
                ((ListViewSubItem_RadioButton)item.SubItems["rb2"]).Checked = true;
            }

            ((ListViewSubItem_CheckBox)item.SubItems["cb2"]).Checked = newIsHyperformanceChecked;

            // Name and shown text change together so that IndexOf matches what is displayed.
            // Nothing here requests a repaint.
            item.Name = newName;
            item.SubItems["game"].Text = newName;
        }

        private void HideHorizontalScrollBar()
        {
            // Hides the horizontal bar and shows the vertical one; this runs at construction and
            // on every invalidation.
            NativeMethods.ShowScrollBar(this.Handle, (int)ScrollBarDirection.SB_HORZ, false);
            NativeMethods.ShowScrollBar(this.Handle, (int)ScrollBarDirection.SB_VERT, true);
        }

        protected override void Dispose(bool disposing)
        {
            // The container made in InitializeComponent is disposed along with the control.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
