/*
 * Shows a fixed five-column details list in which each row carries a checkbox, a name and a pair
 * of mutually exclusive radio buttons, all painted by the control itself. addItem creates the rows
 * and, on its first call, the columns. IndexOf finds rows again by their Name, and the name-based
 * getters and UpdateItem build on it. A mouse click flips a custom cell and then raises the base
 * ItemChecked event. The class attaches LocalEventHandler to that event, and it forwards the event
 * to the subscribers of the replacing ItemChecked event unless bThrowItemChecked is false. Row
 * Tags act as a per-row flag shared by OnMouseMove, OnMouseClick and OnInvalidated to limit
 * repeated repaints.
 */
using common;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace common.Custom_contols
{
    /// <summary>
    /// Owner-drawn ListView with a checkbox column, an application name column and two
    /// radio button columns ("D" / "I") per row.
    /// </summary>
    public class ListView_BelrirelStyle : ListView
    {
        /// <summary>
        /// While false, LocalEventHandler drops base ItemChecked notifications; addItem clears it
        /// only around Items.Add.
        /// </summary>
        private bool bThrowItemChecked;
        /// <summary>
        /// Subscribers of the replacing ItemChecked event; they are invoked only from
        /// LocalEventHandler.
        /// </summary>
        private ItemCheckedEventHandler ItemCheckedLocal;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Returns the first selected index, or -1 when nothing is selected; with MultiSelect off
        /// there is at most one.
        /// </summary>
        public int SelectedIndex
        {
            get { return SelectedIndices.Count > 0 ? SelectedIndices[0] : -1; }
            set
            {
                // An in-range value selects that row. Any other value on a non-empty list selects
                // and then deselects row 0, which leaves no row selected under single selection.
                // On an empty list nothing happens.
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
        /// The setter selects the first row that Equals the given item; a null or foreign item
        /// matches nothing and leaves the selection unchanged.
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
        /// Highlight colours for the enabled and disabled states, used by both OnDrawItem and
        /// OnDrawSubItem; they are protected, so subclasses can change them.
        /// </summary>
        protected Color selectedColor         = SystemColors.Highlight;
        protected Color selectedColorDisabled = System.Drawing.Color.LightGray;

        public ListView_BelrirelStyle()
        {
            InitializeComponent();

            // Forwarding starts enabled; the control listens to its own base ItemChecked so that
            // the replacing event can filter it.
            bThrowItemChecked = true;
            base.ItemChecked += new ItemCheckedEventHandler(this.LocalEventHandler);

            // Reading Handle inside HideHorizontalScrollBar creates the window handle here, before
            // the view properties below are applied.
            HideHorizontalScrollBar();

            this.DoubleBuffered = true;
            this.View               = View.Details;
            this.FullRowSelect      = true;
            // OwnerDraw makes OnDrawColumnHeader, OnDrawItem and OnDrawSubItem responsible for all
            // painting.
            this.OwnerDraw          = true;
            this.AllowColumnReorder = false;
            this.MultiSelect        = false;
            this.HeaderStyle        = ColumnHeaderStyle.Nonclickable;
            this.UseCompatibleStateImageBehavior = false;
        }

        public int addItem(bool active, string gameName, string activeMode)
        {
            // The comparison ignores case: "D" or "d" checks rb1 (the D column) and clears rb2,
            // while any other string, e.g. "I", checks rb2 instead.
            bool modeIsDly = (activeMode.ToLowerInvariant() == "d");

            // Columns are built once, from the control's Width at the first addItem; later resizes
            // do not recompute them.
            if (Columns.Count == 0)
            {
                addColumns();
            }

            // SubItems[0] is the item's own empty text under the 1-pixel column 0, so the added
            // cells land at indices 1 to 4 (cb1, game, rb1, rb2) in step with columns 1 to 4.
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

            // Name is the lookup key for IndexOf and every name-based method; nothing checks it
            // for uniqueness, so with duplicates the first row wins.
            lvi.Name = gameName;

            // Any base ItemChecked raised while the row is inserted is dropped by
            // LocalEventHandler, so adding rows does not reach subscribers as a toggle.
            bThrowItemChecked = false;
            Items.Add(lvi);
            bThrowItemChecked = true;

            return lvi.Index;
        }

        private void addColumns()
        {
            // Each checkbox or radio column is its image width plus 8 pixels of padding.
            int vertScrollbarWidth = SystemInformation.VerticalScrollBarWidth;
            int checkMarkSize      = ListViewSubItem_CheckBox.imageWidth + 8;
            int radioButtonSize    = ListViewSubItem_RadioButton.imageWidth + 8;

            // Column 0 is 1 pixel wide, which effectively hides the item's own text column.
            Columns.Add("null");
            Columns[0].Width = 1;

            Columns.Add(" ");
            Columns[1].Width = checkMarkSize;

            Columns.Add("Application name:");

            // The name column takes the remaining width. For example, with Width 300, both image
            // widths 16 (so 24-pixel columns) and a 17-pixel scrollbar, it gets 300 - 24 - 24 - 24
            // - 8 - 17 + 3 = 206.
            Columns[2].Width = (Width - checkMarkSize - radioButtonSize - radioButtonSize - 8 - vertScrollbarWidth + 3);

            Columns.Add("D");
            Columns[3].Width = radioButtonSize;

            Columns.Add("I");
            Columns[4].Width = radioButtonSize;
        }

        /// <summary>
        /// A row is invalidated the first time the pointer is over it. Its Tag then marks it as
        /// done until OnInvalidated clears all Tags, so moving within the row does not keep
        /// invalidating it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            ListViewItem item = this.GetItemAt(e.X, e.Y);
            if (null != item && item.Tag == null)
            {
                Invalidate(item.Bounds);
                // The Tag is set after Invalidate because the invalidation runs OnInvalidated,
                // which resets every row's Tag.
                item.Tag = "tagged";
            }

            base.OnMouseMove(e);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            // Headers keep the standard look; only the rows are custom-painted.
            e.DrawDefault = true;
        }

        /// <summary>
        /// Paints only the row background: the highlight colour (light gray when disabled) for the
        /// selected row, light gray for any row when disabled, and nothing otherwise. DrawDefault
        /// stays false, so the cells come from OnDrawSubItem.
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
            // White, or light gray when disabled, is passed to the checkbox and radio cells as
            // their background whatever the row's selection.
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
                // Text cells, including the empty column-0 text, are drawn at the cell's top-left
                // corner. The selected row gets white text on the highlight colour, or gray text
                // when disabled.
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

        /// <summary>
        /// Every invalidation resets the MouseMove tags and re-applies the scrollbar setting before
        /// the base raises Invalidated.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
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
        /// Only checkbox and radio cells react; clicks on the name cell just pass to the base.
        /// Nothing toggles while the control is disabled.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            bool toggled = false;

            // HitTest is called twice at the same point, once for the row and once for the cell.
            ListViewItem lvi = this.HitTest(e.X, e.Y).Item;
            ListViewItem.ListViewSubItem subItem = this.HitTest(e.X, e.Y).SubItem;

            if ((null != subItem) && (this.Enabled) && subItem != null)
            {
                if (subItem is ListViewSubItem_CheckBox)
                {
                    ((ListViewSubItem_CheckBox)subItem).Checked = !((ListViewSubItem_CheckBox)subItem).Checked;
                    // The whole row is repainted so the new checkbox image shows, and the Tag
                    // stops OnMouseMove from invalidating it again.
                    Invalidate(lvi.Bounds);
                    lvi.Tag = "tagged";
                    toggled = true;
                }
                else if (subItem is ListViewSubItem_RadioButton)
                {
                    ((ListViewSubItem_RadioButton)subItem).Checked = true;

                    // Clearing every other radio cell in the same row keeps rb1 and rb2 mutually
                    // exclusive; rows do not affect each other.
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

            // ItemChecked is raised only after the base click handling, with the clicked row. It
            // travels through base.OnItemChecked and LocalEventHandler to ItemCheckedLocal.
            base.OnMouseClick(e);

            if (toggled)
            {
                ItemCheckedEventArgs iCEA = new ItemCheckedEventArgs(lvi);
                OnItemChecked(iCEA);
            }
        }

        /// <summary>
        /// Hides the base event and stores handlers in ItemCheckedLocal. Removing before adding
        /// means that subscribing the same handler twice leaves a single registration.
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
        /// Raises the base ItemChecked, which reaches subscribers only through LocalEventHandler.
        /// </summary>
        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
        }

        /// <summary>
        /// Forwards the original sender and arguments; it does nothing while bThrowItemChecked is
        /// false or nobody has subscribed.
        /// </summary>
        public void LocalEventHandler(object sender, ItemCheckedEventArgs e)
        {
            if (bThrowItemChecked && ItemCheckedLocal != null)
            {
                ItemCheckedLocal(sender, e);
            }
        }

        /// <summary>
        /// Column widths are fixed: every drag is cancelled and the width is kept at its current
        /// value.
        /// </summary>
        protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e)
        {
            e.Cancel = true;
            e.NewWidth = Columns[e.ColumnIndex].Width;
        }

        /// <summary>
        /// The empty body with no base call means the base handling does not run and EnabledChanged
        /// is not raised from here.
        /// </summary>
        protected override void OnEnabledChanged(System.EventArgs e)
        {
        }

        /// <summary>
        /// Scans the rows in order and returns the first exact, case-sensitive Name match, or -1.
        /// </summary>
        public int IndexOf(string name)
        {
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
            // The Items indexer throws for an index outside 0 to Count-1. This method raises no
            // ItemChecked itself and requests no repaint.
            ListViewItem lvi = Items[itemIndex];
            if (lvi != null)
            {
                ListViewSubItem_CheckBox cb = (ListViewSubItem_CheckBox)lvi.SubItems["cb1"];
                cb.Checked = isChecked;
            }
        }

        public bool GetItemChecked(int itemIndex)
        {
            // Reads cb1 only; an out-of-range index throws from the Items indexer.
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
            // An unknown name gives false, and the && keeps GetItemChecked from being called with
            // -1.
            return ((-1 != i) && GetItemChecked(i));
        }

        /// <summary>
        /// Returns "D" if the item has the D radio selected, otherwise returns "I".
        /// </summary>
        public string GetItemMode(int itemIndex)
        {
            ListViewItem lvi = Items[itemIndex];
            if (lvi != null)
            {
                // Only rb1 is read, so the row reports "I" whenever rb1 is unchecked.
                ListViewSubItem_RadioButton rb = (ListViewSubItem_RadioButton)lvi.SubItems["rb1"];
                return (rb.Checked) ? "D" : "I";
            }
            return "D";
        }

        public string GetItemMode(string itemName)
        {
            int i = IndexOf(itemName);
            // An unknown name falls back to "D", the same default as the index overload.
            return (-1 != i) ? GetItemMode(i) : "D";
        }

        /// <summary>
        /// Returns the index of the matched item, -1 when no row has the name.
        /// </summary>
        public int UpdateItem(string oldName, bool newChecked, string newName, string newMode)
        {
            // The lookup uses the row's current name; after the call the row is found by newName
            // instead.
            int index = IndexOf(oldName);
            if (-1 != index)
            {
                UpdateItem(Items[index], newChecked, newName, newMode);
            }
            return index;
        }

        public void UpdateItem(ListViewItem item, bool newChecked, string newName, string newMode)
        {
            ((ListViewSubItem_CheckBox)item.SubItems["cb1"]).Checked = newChecked;

            // The comparison ignores case as in addItem: "d" or "D" selects rb1 and any other
            // string selects rb2; a null mode throws here.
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

            // Both the lookup key and the shown text change, which keeps IndexOf in step with the
            // display. No repaint is requested here.
            item.Name = newName;
            item.SubItems["game"].Text = newName;
        }

        private void HideHorizontalScrollBar()
        {
            // Asks for the horizontal bar to be hidden and the vertical bar shown; this runs from
            // the constructor and again on every invalidation.
            NativeMethods.ShowScrollBar(this.Handle, (int)ScrollBarDirection.SB_HORZ, false);
            NativeMethods.ShowScrollBar(this.Handle, (int)ScrollBarDirection.SB_VERT, true);
        }

        protected override void Dispose(bool disposing)
        {
            // components exists only after InitializeComponent and is released before the base
            // disposes the control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
