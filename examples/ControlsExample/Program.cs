using System;
using System.Drawing;
using System.Windows.Forms;
using common;
using common.Custom_contols;

namespace ControlsExample
{
    /// <summary>
    /// Shows each of common's WinForms controls with a few items; the label below reports clicks.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// WinForms needs the main thread in a single-threaded apartment; OLE features such as drag
        /// and drop and the clipboard fail without it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Form form = new Form { Text = "common controls", ClientSize = new Size(560, 420) };
            Label status = new Label { Dock = DockStyle.Bottom, Height = 24, Text = "Click a row's checkbox or D/I button." };

            DoubleBufferedTabControl tabs = new DoubleBufferedTabControl { Dock = DockStyle.Fill };
            TabPage gamesPage = new TabPage("Games"), hpPage = new TabPage("Games (HP)"), optionsPage = new TabPage("Options");
            tabs.TabPages.AddRange(new[] { gamesPage, hpPage, optionsPage });

            ListView_BelrirelStyle games = new ListView_BelrirelStyle { Size = new Size(540, 340) };
            // addItem takes the active flag, the row name and the mode letter, and returns the new
            // row's index.
            games.addItem(true, "Crysis", "D");
            games.addItem(false, "Half-Life 2", "D");
            games.addItem(true, "Media Player", "I");
            // Clicking a row's checkbox or mode button raises ItemChecked; the handler reads both
            // values back by row index.
            games.ItemChecked += (sender, e) => status.Text = e.Item.Name + ": active " + games.GetItemChecked(e.Item.Index) + ", mode " + games.GetItemMode(e.Item.Index);
            gamesPage.Controls.Add(games);

            ListView_BelrirelStyle_HP hpGames = new ListView_BelrirelStyle_HP { Size = new Size(540, 340) };
            // The fourth argument is the row's HP checkbox; Racer below starts with it cleared.
            hpGames.addItem(true, "Crysis", "D", true, true);
            hpGames.addItem(true, "Racer", "I", false, true);
            hpGames.ItemChecked += (sender, e) => status.Text = e.Item.Name + ": HP " + hpGames.GetItemHPChecked(e.Item.Index);
            hpPage.Controls.Add(hpGames);

            optionsPage.BackColor = Color.FromArgb(0x00, 0x17, 0x42); // the dark background the styled controls are drawn for
            CheckBox_BelrirelStyle trayBox = new CheckBox_BelrirelStyle { Text = "Minimize to tray", Location = new Point(20, 20), AutoSize = true, ForeColor = Color.White };
            trayBox.CheckedChanged += (sender, e) => status.Text = "Minimize to tray: " + trayBox.Checked;
            RadioButton_BelrirelStyle show = new RadioButton_BelrirelStyle { Text = "Show icon", Location = new Point(20, 60), AutoSize = true, Checked = true };
            RadioButton_BelrirelStyle hide = new RadioButton_BelrirelStyle { Text = "Hide icon", Location = new Point(20, 90), AutoSize = true };
            hide.CheckedChanged += (sender, e) => status.Text = "Icon hidden: " + hide.Checked;
            DrawingArea_BelrirelStyle drawing = new DrawingArea_BelrirelStyle(new Bitmap(64, 64)) { Location = new Point(20, 130), Size = new Size(64, 64) };
            optionsPage.Controls.AddRange(new Control[] { trayBox, show, hide, drawing });

            // Order matters: WinForms docks the last added control first, so the status label
            // takes the bottom strip before the tab control fills the rest.
            form.Controls.Add(tabs);
            form.Controls.Add(status);
            Application.Run(form);
        }
    }
}
