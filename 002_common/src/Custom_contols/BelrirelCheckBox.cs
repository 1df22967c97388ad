/*
 * A CheckBox whose CheckedChanged event can be silenced for changes made in code. The base event
 * is routed through LocalEventHandler into a private delegate, and SetCheckedWithoutEvent clears a
 * flag while setting Checked so that subscribers are not called.
 */
using System;
using System.Windows.Forms;

namespace common.Custom_contols
{
    public class BelrirelCheckBox : CheckBox
    {
        private bool bThrowCheckedChanged;
        private EventHandler CheckedChangedLocal;

        public BelrirelCheckBox()
        {
            bThrowCheckedChanged = true;
            base.CheckedChanged += LocalEventHandler;
        }

        public new event System.EventHandler CheckedChanged
        {
            add
            {
                // Removing first means a handler added twice is still called only once.
                this.CheckedChangedLocal -= value;
                this.CheckedChangedLocal += value;
            }
            remove
            {
                this.CheckedChangedLocal -= value;
            }
        }

        public void SetCheckedWithoutEvent(bool value)
        {
            bThrowCheckedChanged = false;
            Checked = value;
            bThrowCheckedChanged = true;
        }

        public void LocalEventHandler(object sender, EventArgs e)
        {
            if (true == bThrowCheckedChanged)
            {
                if (null != CheckedChangedLocal)
                    CheckedChangedLocal.Invoke(sender, e);
            }
        }
    }
}
