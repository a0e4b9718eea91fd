// Stand-in for the teach-pendant SDK: command-bar menus (a dialog shows its Menu as buttons).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class Menu : Component
    {
        public Menu()
        {
            MenuItems = new MenuItemCollection(this);
        }

        public MenuItemCollection MenuItems { get; }

        /// <summary>
        /// Raised when an item is added to or removed from MenuItems.
        /// </summary>
        internal event EventHandler ItemsChanged;

        internal void OnItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MainMenu : Menu
    {
    }

    public class MenuItem : Menu
    {
        private string _text = string.Empty;
        private bool _enabled = true;
        private bool _checked;
        private bool _dockToRight;

        public MenuItem()
        {
        }

        public MenuItem(string text)
        {
            _text = text;
        }

        public event EventHandler Click;

        /// <summary>
        /// Raised when Text, Enabled or Checked change (DockToRight with ItemsChanged of the menu).
        /// </summary>
        internal event EventHandler Changed;

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                OnChanged();
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnChanged();
            }
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                OnChanged();
            }
        }

        public bool DockToRight
        {
            get { return _dockToRight; }
            set
            {
                _dockToRight = value;
                Parent?.OnItemsChanged();
            }
        }

        public Image Image { get; set; }

        public Image ImageSelected { get; set; }

        public int Index { get; set; }

        public bool Pressed { get; set; }

        public int Width { get; set; }

        internal Menu Parent { get; set; }

        internal void OnClick(EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MenuItemCollection : IEnumerable
    {
        private readonly Menu _owner;
        private readonly List<MenuItem> _items = new List<MenuItem>();

        internal MenuItemCollection(Menu owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public MenuItem this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(MenuItem item)
        {
            item.Parent = _owner;
            _items.Add(item);
            _owner.OnItemsChanged();
            return _items.Count - 1;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
