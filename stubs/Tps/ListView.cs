// Stand-in for the teach-pendant SDK: list view with its own item type over a Windows Forms list view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public enum SortOrder
    {
        None,
        Ascending,
        Descending
    }

    public class ColumnHeader : System.Windows.Forms.ColumnHeader
    {
    }

    public class ListViewItem : System.Windows.Forms.ListViewItem, IDisposable
    {
        private bool _enabled = true;

        public ListViewItem()
        {
        }

        public ListViewItem(string text)
            : base(text)
        {
        }

        /// <summary>
        /// A disabled item is greyed and cannot be selected or activated.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                ForeColor = value ? Color.Empty : SystemColors.GrayText;
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Pendant list view: a tap on an item selects it and raises ItemActivate (a tap on the
    /// selected item raises it again). Setting SelectedIndex selects without activating. Items
    /// are kept in the order added until Sort() is called.
    /// </summary>
    public class ListView : TpsControl
    {
        private readonly System.Windows.Forms.ListView _list;
        private bool _selecting;
        private bool _activatedOnMouseDown;

        public ListView()
        {
            _list = new System.Windows.Forms.ListView();
            _list.Dock = DockStyle.Fill;
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.MultiSelect = false;
            _list.HideSelection = false;
            _list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _list.SelectedIndexChanged += OnListSelectedIndexChanged;
            _list.MouseUp += OnListMouseUp;
            Controls.Add(_list);
            Items = new ListViewItemCollection(_list);
        }

        public event EventHandler ItemActivate;

        public System.Windows.Forms.ListView.ColumnHeaderCollection Columns
        {
            get { return _list.Columns; }
        }

        public ListViewItemCollection Items { get; }

        public View View
        {
            get { return _list.View; }
            set { _list.View = value; }
        }

        public ImageList SmallImageList
        {
            get { return _list.SmallImageList; }
            set { _list.SmallImageList = value; }
        }

        public bool Scrollable
        {
            get { return _list.Scrollable; }
            set { _list.Scrollable = value; }
        }

        public bool ShowSelection
        {
            get { return !_list.HideSelection; }
            set { _list.HideSelection = !value; }
        }

        public bool ShowNumberOfItems { get; set; }

        public bool SelectionEnabledOverScrollbuttons { get; set; }

        public int ItemHeigth { get; set; }

        public SortOrder Sorting { get; set; } = SortOrder.Ascending;

        public ListViewItem SelectedItem
        {
            get { return _list.SelectedItems.Count > 0 ? (ListViewItem)_list.SelectedItems[0] : null; }
        }

        public int SelectedIndex
        {
            get { return _list.SelectedIndices.Count > 0 ? _list.SelectedIndices[0] : -1; }
            set
            {
                _selecting = true;
                try
                {
                    _list.SelectedIndices.Clear();
                    if (value >= 0 && value < _list.Items.Count)
                    {
                        _list.Items[value].Selected = true;
                        _list.EnsureVisible(value);
                    }
                }
                finally
                {
                    _selecting = false;
                }
            }
        }

        public void Sort()
        {
            if (Sorting == SortOrder.None)
            {
                return;
            }
            List<System.Windows.Forms.ListViewItem> items = new List<System.Windows.Forms.ListViewItem>();
            foreach (System.Windows.Forms.ListViewItem item in _list.Items)
            {
                items.Add(item);
            }
            int sign = Sorting == SortOrder.Descending ? -1 : 1;
            items.Sort((a, b) => sign * string.Compare(a.Text, b.Text, StringComparison.CurrentCulture));
            _selecting = true;
            try
            {
                _list.BeginUpdate();
                _list.Items.Clear();
                _list.Items.AddRange(items.ToArray());
                _list.EndUpdate();
            }
            finally
            {
                _selecting = false;
            }
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            _list.ForeColor = ForeColor;
            base.OnForeColorChanged(e);
        }

        private void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_selecting || _list.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = _list.SelectedItems[0] as ListViewItem;
            if (item != null && !item.Enabled)
            {
                item.Selected = false;
                return;
            }
            _activatedOnMouseDown = Control.MouseButtons != MouseButtons.None;
            ItemActivate?.Invoke(this, EventArgs.Empty);
        }

        private void OnListMouseUp(object sender, MouseEventArgs e)
        {
            if (_activatedOnMouseDown)
            {
                _activatedOnMouseDown = false;
                return;
            }
            System.Windows.Forms.ListViewItem hit = _list.GetItemAt(e.X, e.Y);
            if (hit != null && hit.Selected && (!(hit is ListViewItem) || ((ListViewItem)hit).Enabled))
            {
                ItemActivate?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ListViewItemCollection : IEnumerable
    {
        private readonly System.Windows.Forms.ListView _list;

        internal ListViewItemCollection(System.Windows.Forms.ListView list)
        {
            _list = list;
        }

        public int Count
        {
            get { return _list.Items.Count; }
        }

        public ListViewItem this[int index]
        {
            get { return (ListViewItem)_list.Items[index]; }
        }

        public ListViewItem Add(ListViewItem item)
        {
            _list.Items.Add(item);
            return item;
        }

        public ListViewItem Insert(int index, ListViewItem item)
        {
            _list.Items.Insert(index, item);
            return item;
        }

        public void RemoveAt(int index)
        {
            _list.Items.RemoveAt(index);
        }

        public void Clear()
        {
            _list.Items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _list.Items.GetEnumerator();
        }
    }
}
