/*
 * A tool strip with Back and Forward split buttons for page history. Each split button's drop-down
 * lists recent pages, followed by a separator and a History entry. The owning code fills the
 * lists, enables the buttons and sets their tooltips through the internal methods. Clicks are
 * turned into the four public events, and a page entry's event carries the Guid stored in its Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    public class PageHistoryToolStrip : ToolStripEx
    {
        private readonly ToolStripItem _backEntireHistoryToolStripButton;
        /// <summary>
        /// Each drop-down gets its own History item because a ToolStripItem can belong to only one
        /// item collection at a time; sharing one would move it out of the first drop-down.
        /// </summary>
        private readonly ToolStripItem _forwardEntireHistoryToolStripButton;
        private IContainer components;
        private ToolStripSplitButton _backToolStripSplitButton;
        private ToolStripSplitButton _forwardToolStripSplitButton;

        /// <summary>
        /// The events are raised only when someone subscribes; they carry no page data except
        /// NavigateToRecentPageRequested, which carries the chosen page's Guid.
        /// </summary>
        public event Action BackwardNavigationRequested;
        public event Action ForwardNavigationRequested;
        public event Action<Guid> NavigateToRecentPageRequested;
        public event Action ViewAllHistoryItemsRequested;

        public PageHistoryToolStrip()
        {
            InitializeComponent();
            // Both History items use the same click handler, so either drop-down raises
            // ViewAllHistoryItemsRequested.
            _backEntireHistoryToolStripButton = new ToolStripMenuItem("&History", Properties.Resources.History, _entireHistoryToolStripButton_onClick);
            _forwardEntireHistoryToolStripButton = new ToolStripMenuItem("&History", Properties.Resources.History, _entireHistoryToolStripButton_onClick);
        }

        /// <summary>
        /// Write-only: it just replaces the Back button's tooltip.
        /// </summary>
        internal string BackwardText
        {
            set { _backToolStripSplitButton.ToolTipText = value; }
        }

        internal string ForwardText
        {
            set { _forwardToolStripSplitButton.ToolTipText = value; }
        }

        /// <summary>
        /// Rebuilds the whole Back drop-down. Each pair adds an entry showing the name with the
        /// Guid kept in Tag, followed by the separator and the History item. Two pages give four
        /// entries; an empty list leaves only the separator and History.
        /// </summary>
        internal void UpdateBackwardPageNames(List<KeyValuePair<Guid, string>> pageNames)
        {
            _backToolStripSplitButton.DropDownItems.Clear();
            foreach(KeyValuePair<Guid, string> keyValue in pageNames)
            {                          
                // Page entries use DropDownButtonClicked, which relies on the Guid placed in Tag
                // on the next line.
                ToolStripItem tsmi = _backToolStripSplitButton.DropDownItems.Add(keyValue.Value, null, DropDownButtonClicked);
                tsmi.Tag = keyValue.Key;
            }

            _backToolStripSplitButton.DropDownItems.Add(new ToolStripSeparator());

            _backToolStripSplitButton.DropDownItems.Add(_backEntireHistoryToolStripButton);
        }

        /// <summary>
        /// Works the same way as UpdateBackwardPageNames, but for the Forward drop-down.
        /// </summary>
        internal void UpdateForwardPageNames(List<KeyValuePair<Guid, string>> pageNames)
        {
            _forwardToolStripSplitButton.DropDownItems.Clear();
            foreach (KeyValuePair<Guid, string> keyValue in pageNames)
            {
                ToolStripItem tsmi = _forwardToolStripSplitButton.DropDownItems.Add(keyValue.Value, null, DropDownButtonClicked);
                tsmi.Tag = keyValue.Key;
            }

            _forwardToolStripSplitButton.DropDownItems.Add(new ToolStripSeparator());

            _forwardToolStripSplitButton.DropDownItems.Add(_forwardEntireHistoryToolStripButton);
        }

        /// <summary>
        /// Disabling the split button blocks both its main click and its drop-down.
        /// </summary>
        internal void AllowBackwardPageNavigation(bool allowed)
        {
            _backToolStripSplitButton.Enabled = allowed;
        }

        internal void AllowForwardPageNavigation(bool allowed)
        {
            _forwardToolStripSplitButton.Enabled = allowed;
        }

        /// <summary>
        /// Switches the History entries in both drop-downs together; there is no separate switch
        /// per direction.
        /// </summary>
        internal void AllowEntirePageHistoryNavigation(bool allowed)
        {
            _backEntireHistoryToolStripButton.Enabled = allowed;
            _forwardEntireHistoryToolStripButton.Enabled = allowed;
        }

        /// <summary>
        /// Only page entries reach here, and each carries a Guid in Tag; the History items have
        /// their own handler.
        /// </summary>
        private void DropDownButtonClicked(object sender, EventArgs e)
        {
            SignalNavigateToPageRequested((Guid)((ToolStripItem)sender).Tag);
        }

        /// <summary>
        /// A click on the main part of the split button means one step back, not a jump from the
        /// list.
        /// </summary>
        private void _backToolStripSplitButton_ButtonClick(object sender, EventArgs e)
        {
            SignalBackwardNavigationRequested();
        }

        private void _forwardToolStripSplitButton_ButtonClick(object sender, EventArgs e)
        {
            SignalForwardNavigationRequested();
        }

        private void _entireHistoryToolStripButton_onClick(object sender, EventArgs e)
        {
            SignalViewAllHistoryItemsRequested();
        }

        /// <summary>
        /// The null check avoids a NullReferenceException when nothing has subscribed; the other
        /// Signal methods follow the same pattern.
        /// </summary>
        private void SignalBackwardNavigationRequested()
        {
            if (BackwardNavigationRequested != null)
            {
                BackwardNavigationRequested();
            }
        }

        private void SignalForwardNavigationRequested()
        {
            if (ForwardNavigationRequested != null)
            {
                ForwardNavigationRequested();
            }
        }

        private void SignalNavigateToPageRequested(Guid guid)
        {
            if (NavigateToRecentPageRequested != null)
            {
                NavigateToRecentPageRequested(guid);
            }
        }

        private void SignalViewAllHistoryItemsRequested()
        {
            if (ViewAllHistoryItemsRequested != null)
            {
                ViewAllHistoryItemsRequested();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is only disposed on an explicit Dispose, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            _backToolStripSplitButton = new ToolStripSplitButton();
            _forwardToolStripSplitButton = new ToolStripSplitButton();
            SuspendLayout();
            // 
            // _backToolStripSplitButton
            // 
            _backToolStripSplitButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            _backToolStripSplitButton.Image = Properties.Resources.HistoryBackward;
            _backToolStripSplitButton.ImageTransparentColor = Color.Magenta;
            _backToolStripSplitButton.Name = "_backToolStripSplitButton";
            _backToolStripSplitButton.Size = new Size(32, 22);
            _backToolStripSplitButton.Text = "Back";
            _backToolStripSplitButton.ToolTipText = "Move Back";
            _backToolStripSplitButton.ButtonClick += new EventHandler(_backToolStripSplitButton_ButtonClick);
            // 
            // _forwardToolStripSplitButton
            // 
            _forwardToolStripSplitButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            _forwardToolStripSplitButton.Image = Properties.Resources.HistoryForward;
            _forwardToolStripSplitButton.ImageTransparentColor = Color.Magenta;
            _forwardToolStripSplitButton.Name = "_forwardToolStripSplitButton";
            _forwardToolStripSplitButton.Size = new Size(32, 22);
            _forwardToolStripSplitButton.Text = "Forward";
            _forwardToolStripSplitButton.ToolTipText = "Move Forward";
            _forwardToolStripSplitButton.ButtonClick += new EventHandler(_forwardToolStripSplitButton_ButtonClick);
            // 
            // PageHistoryToolStrip
            // 
            Items.AddRange(new ToolStripItem[] { _backToolStripSplitButton, _forwardToolStripSplitButton });
            ResumeLayout(false);
        }
    }
}
