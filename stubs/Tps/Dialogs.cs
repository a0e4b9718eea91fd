// Stand-in for the teach-pendant SDK: the pendant's 640x390 dialogs with a title line, a main panel and a command bar.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// A dialog is a child control laid over its owner (ShowMe) and taken away again (CloseMe).
    /// The command bar shows the Menu items as buttons: items from the left, DockToRight items
    /// and then ActionItem and CancelItem from the right; an item with sub-items opens them as a
    /// column of buttons above it.
    /// </summary>
    public class GTPUMasterDialog : TpsControl
    {
        private const int TitleHeight = 24;
        private const int BarHeight = 44;
        private const int SlotWidth = 128;

        private readonly Label _title;
        private readonly Panel _mainPanel;
        private readonly Panel _commandBar;
        private readonly Panel _dropUp;
        private readonly MenuItem _actionItem;
        private readonly MenuItem _cancelItem;
        private readonly Dictionary<MenuItem, System.Windows.Forms.Button> _barButtons =
            new Dictionary<MenuItem, System.Windows.Forms.Button>();
        private MainMenu _menu;
        private bool _actionItemEnabled;
        private bool _cancelItemEnabled;
        private bool _closed;

        public GTPUMasterDialog()
        {
            BackColor = Color.FromArgb(210, 215, 225);
            Size = new Size(640, 390);

            _title = new Label();
            _title.Name = "Title";
            _title.Font = TpsFont.Font11b;
            _title.TextAlign = ContentAlignment.MiddleLeft;
            _title.SetBounds(0, 0, 640, TitleHeight);

            _mainPanel = new Panel();
            _mainPanel.Name = "MainPanel";
            _mainPanel.BackColor = Color.White;
            _mainPanel.SetBounds(0, TitleHeight, 640, 390 - TitleHeight - BarHeight);

            _commandBar = new Panel();
            _commandBar.Name = "CommandBar";
            _commandBar.BackColor = Color.FromArgb(180, 190, 205);
            _commandBar.SetBounds(0, 390 - BarHeight, 640, BarHeight);

            _dropUp = new Panel();
            _dropUp.Name = "DropUp";
            _dropUp.BorderStyle = BorderStyle.FixedSingle;
            _dropUp.Visible = false;

            Controls.Add(_dropUp);
            Controls.Add(_title);
            Controls.Add(_commandBar);
            Controls.Add(_mainPanel);

            _actionItem = new MenuItem();
            _actionItem.Click += (sender, e) => ActionItem_Click(sender, e);
            _cancelItem = new MenuItem();
            _cancelItem.Click += (sender, e) => CancelItem_Click(sender, e);
            LayoutCommandBar();
        }

        public event CancelEventHandler Closing;

        public Panel MainPanel
        {
            get { return _mainPanel; }
        }

        public MainMenu Menu
        {
            get { return _menu; }
            set
            {
                if (_menu != null)
                {
                    _menu.ItemsChanged -= OnMenuItemsChanged;
                }
                _menu = value;
                if (_menu != null)
                {
                    _menu.ItemsChanged += OnMenuItemsChanged;
                }
                LayoutCommandBar();
            }
        }

        public MenuItem ActionItem
        {
            get { return _actionItem; }
        }

        public MenuItem CancelItem
        {
            get { return _cancelItem; }
        }

        public bool ActionItemEnabled
        {
            get { return _actionItemEnabled; }
            set
            {
                if (_actionItemEnabled == value)
                {
                    return;
                }
                _actionItemEnabled = value;
                LayoutCommandBar();
            }
        }

        public bool CancelItemEnabled
        {
            get { return _cancelItemEnabled; }
            set
            {
                if (_cancelItemEnabled == value)
                {
                    return;
                }
                _cancelItemEnabled = value;
                LayoutCommandBar();
            }
        }

        /// <summary>
        /// Lays the dialog over the owner (at its top-left corner, in front of its controls).
        /// </summary>
        public void ShowMe(Control owner)
        {
            _closed = false;
            Location = Point.Empty;
            owner.Controls.Add(this);
            Visible = true;
            BringToFront();
        }

        /// <summary>
        /// Takes the dialog away from its owner; nothing happens when it is already closed or disposed.
        /// </summary>
        public void CloseMe()
        {
            if (_closed || IsDisposed)
            {
                return;
            }
            _closed = true;
            _dropUp.Visible = false;
            Visible = false;
            if (Parent != null)
            {
                Parent.Controls.Remove(this);
            }
        }

        protected virtual void ActionItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected virtual void CancelItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected virtual void OnClosing(CancelEventArgs e)
        {
            Closing?.Invoke(this, e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            _title.Text = Text;
            base.OnTextChanged(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                if (_menu != null)
                {
                    _menu.ItemsChanged -= OnMenuItemsChanged;
                }
                foreach (MenuItem item in _barButtons.Keys)
                {
                    item.Changed -= OnBarItemChanged;
                }
                _closed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Raises Closing, and closes the dialog unless a handler cancelled (or already closed it).
        /// </summary>
        private void Close()
        {
            if (_closed || IsDisposed)
            {
                return;
            }
            CancelEventArgs ce = new CancelEventArgs();
            OnClosing(ce);
            if (!ce.Cancel)
            {
                CloseMe();
            }
        }

        private void OnMenuItemsChanged(object sender, EventArgs e)
        {
            LayoutCommandBar();
        }

        private void LayoutCommandBar()
        {
            if (IsDisposed)
            {
                return;
            }
            _dropUp.Visible = false;
            foreach (KeyValuePair<MenuItem, System.Windows.Forms.Button> pair in _barButtons)
            {
                pair.Key.Changed -= OnBarItemChanged;
                pair.Value.Dispose();
            }
            _barButtons.Clear();
            _commandBar.Controls.Clear();

            List<MenuItem> left = new List<MenuItem>();
            List<MenuItem> right = new List<MenuItem>();
            if (_menu != null)
            {
                foreach (MenuItem item in _menu.MenuItems)
                {
                    (item.DockToRight ? right : left).Add(item);
                }
            }
            if (_actionItemEnabled)
            {
                right.Add(_actionItem);
            }
            if (_cancelItemEnabled)
            {
                right.Add(_cancelItem);
            }

            int count = left.Count + right.Count;
            int slot = count * SlotWidth > _commandBar.Width ? _commandBar.Width / count : SlotWidth;
            for (int i = 0; i < left.Count; i++)
            {
                AddBarButton(left[i], i * slot, slot);
            }
            int rightStart = _commandBar.Width - right.Count * slot;
            for (int i = 0; i < right.Count; i++)
            {
                AddBarButton(right[i], rightStart + i * slot, slot);
            }
        }

        private void AddBarButton(MenuItem item, int x, int width)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button();
            button.SetBounds(x + 1, 2, width - 2, BarHeight - 4);
            button.Font = TpsFont.Font10b;
            button.BackColor = Color.FromArgb(235, 238, 243);
            button.Tag = item;
            UpdateBarButton(item, button);
            button.Click += OnBarButtonClick;
            item.Changed += OnBarItemChanged;
            _barButtons[item] = button;
            _commandBar.Controls.Add(button);
        }

        private static void UpdateBarButton(MenuItem item, System.Windows.Forms.Button button)
        {
            button.Text = item.Text;
            button.Image = item.Image;
            button.Enabled = item.Enabled;
        }

        private void OnBarItemChanged(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            System.Windows.Forms.Button button;
            if (_barButtons.TryGetValue(item, out button))
            {
                UpdateBarButton(item, button);
            }
        }

        private void OnBarButtonClick(object sender, EventArgs e)
        {
            System.Windows.Forms.Button button = (System.Windows.Forms.Button)sender;
            MenuItem item = (MenuItem)button.Tag;
            bool dropUpWasOpenHere = _dropUp.Visible && _dropUp.Tag == item;
            _dropUp.Visible = false;
            if (item.MenuItems.Count == 0)
            {
                item.OnClick(EventArgs.Empty);
            }
            else if (!dropUpWasOpenHere)
            {
                OpenDropUp(item, button);
            }
        }

        private void OpenDropUp(MenuItem item, System.Windows.Forms.Button barButton)
        {
            while (_dropUp.Controls.Count > 0)
            {
                _dropUp.Controls[0].Dispose();
            }
            const int rowHeight = 40;
            int width = System.Math.Max(barButton.Width + 2, 180);
            int y = 0;
            foreach (MenuItem subItem in item.MenuItems)
            {
                System.Windows.Forms.Button button = new System.Windows.Forms.Button();
                button.SetBounds(0, y, width - 2, rowHeight);
                button.Font = TpsFont.Font10b;
                button.TextAlign = ContentAlignment.MiddleLeft;
                button.ImageAlign = ContentAlignment.MiddleLeft;
                button.TextImageRelation = TextImageRelation.ImageBeforeText;
                button.Image = subItem.Checked ? CheckMark() : EmptyMark();
                button.Text = subItem.Text;
                button.BackColor = subItem.Checked ? Color.FromArgb(200, 220, 240) : Color.White;
                button.Enabled = subItem.Enabled;
                button.Tag = subItem;
                button.Click += OnDropUpButtonClick;
                _dropUp.Controls.Add(button);
                y += rowHeight;
            }
            int height = y + 2;
            int x = System.Math.Min(_commandBar.Left + barButton.Left - 1, Width - width);
            _dropUp.SetBounds(x, _commandBar.Top - height, width, height);
            _dropUp.Tag = item;
            _dropUp.Visible = true;
            _dropUp.BringToFront();
        }

        private static Image CheckMark()
        {
            Image image = EmptyMark();
            using (Graphics g = Graphics.FromImage(image))
            using (Pen pen = new Pen(Color.Black, 3))
            {
                g.DrawLines(pen, new[] { new Point(3, 9), new Point(7, 14), new Point(15, 3) });
            }
            return image;
        }

        private static Image EmptyMark()
        {
            return new Bitmap(18, 18);
        }

        private void OnDropUpButtonClick(object sender, EventArgs e)
        {
            _dropUp.Visible = false;
            ((MenuItem)((Control)sender).Tag).OnClick(EventArgs.Empty);
        }
    }

    /// <summary>
    /// A pendant form: a dialog whose command bar menu exists from the start (MainMenu).
    /// </summary>
    public class TpsForm : GTPUMasterDialog
    {
        public TpsForm()
        {
            Menu = new MainMenu();
        }

        public MainMenu MainMenu
        {
            get { return Menu; }
        }
    }
}
