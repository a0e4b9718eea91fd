namespace DRAVEVIO.Robotics.Processes.Spot
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Text;
  
  using DRAVEVIO.Robotics;
	using DRAVEVIO.Robotics.Controllers;
	using DRAVEVIO.Robotics.Tps;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using DRAVEVIO.Robotics.Tps.Resources;
	using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

	using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
	using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
	using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;

  /// <summary>
  /// Class for updating the output panel with signals.
  /// </summary>
  internal class OutputPanel : TpsControl
  {
    #region private variables
    /// <summary>
    /// Variable for ResourceManager
    /// </summary>
    private TpsResourceManager _resourceManager;

    /// <summary>
    /// Variable for the height of output panel
    /// </summary>
    private int _height = 280;
    /// <summary>
    /// Variable for the width of output panel
    /// </summary>
    private int _width = 290;
    /// <summary>
    /// Variable for list view control with the output signals
    /// </summary>
    private ListView _listViewOutputSignals;
    /// <summary>
    /// Variable for the listview column header
    /// </summary>
    private ColumnHeader _clmNameControl;

    /// <summary>
    /// The images showing the signal states
    /// </summary>
    private ImageList _imageListLarge;

    /// <summary>
    /// Variable for holding the selected view
    /// </summary>
    private string _selectedView = string.Empty;
    /// <summary>
    /// Variable for holding the selected equipment
    /// </summary>
    private int _selectedEq = 0;
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="manager">The panel's resource manager</param>
		/// <param name="selView">The selected view</param>
		/// <param name="gunNumber">The selected gun number</param>
    /// <param name="width">The panel's width</param>
    /// <param name="height">The panel's height</param>
    public OutputPanel(TpsResourceManager manager,string selView,int gunNumber, int width, int height)
    {
      _resourceManager = manager;
      _width = width;
      _height = height;
      this.InitializeComponent();
      // The list is filled before ShiftModeAppearance runs, and that call decides whether item
      // clicks are handled and whether the selection is shown.
      this.UpdateOutputValues(selView, gunNumber);

      // Set the mode of application (automatic/manual).
      this.ShiftModeAppearance();
    }

    /// <summary>
    /// Enables or disables the list view
    /// </summary>
    public bool EnableListView
    {
      set
      {
        _listViewOutputSignals.Enabled = value;
      }
    }

    /// <summary>
    /// Set the selected index of the list view.
    /// </summary>
    public int SelectedIndex
    {
      set
      {
        // The index is only assigned when it changes, so setting the same index again does nothing
        // to the list view.
        if (_listViewOutputSignals.SelectedIndex != value)
        {
          _listViewOutputSignals.SelectedIndex = value;
        }
      }
    }

    /// <summary>
    /// Initialize the Output Panel control
    /// </summary>
    private void InitializeComponent()
    {
      Size = new Size(_width, _height);

      //Column for Name and state(value))
      _clmNameControl = new ColumnHeader();
      _clmNameControl.Width = this.Width;
      _clmNameControl.Text = _resourceManager.GetString("SPOT_TXT_OUTPUTSIG");
      _clmNameControl.TextAlign = HorizontalAlignment.Left;

      _imageListLarge = new System.Windows.Forms.ImageList();
      _imageListLarge.ImageSize = new System.Drawing.Size(33, 30);
      _imageListLarge.Images.Add(_resourceManager.GetImage(@"SWdigital_0_ListView.gif"));
      _imageListLarge.Images.Add(_resourceManager.GetImage(@"SWdigital_1_ListView.gif"));
      _imageListLarge.Images.Add(_resourceManager.GetImage(@"SWdigital_error_ListView.gif"));

      //list view for output signals
      _listViewOutputSignals = new ListView();
      _listViewOutputSignals.Location = new Point(0, 0);
      _listViewOutputSignals.Size = this.Size;
      _listViewOutputSignals.View = View.Details;
      _listViewOutputSignals.Font = TpsFont.Font11b;
      _listViewOutputSignals.ShowSelection = true;
      _listViewOutputSignals.Scrollable = true;

      _listViewOutputSignals.Columns.Add(_clmNameControl);
      _listViewOutputSignals.ItemHeigth = 34;
      _listViewOutputSignals.SmallImageList = this._imageListLarge;
      _listViewOutputSignals.Enabled = true;

      // Listview item click event handler.
      _listViewOutputSignals.ItemActivate += new EventHandler(_onIOSignalItemClick);

      this.Controls.Add(_listViewOutputSignals);
    }

    /// <summary>
    /// Add the name and image to _listViewOutputSignals
    /// </summary>
    /// <param name="s">Current EquipmentSignal</param>
    /// <param name="realName">The RealName of the EquipmentSignal</param>
    /// <param name="newVal">The current value of the EquipmentSignal</param>
    /// <param name="sigQ">The SignalQuality property of the EquipmentSignal</param>
    private void AddListViewItems(EquipmentSignal s, string realName, float newVal, SignalQuality sigQ)
    {
      try
      {
        // Stop updating the listview so the items are not shown until it is updated with images.
        _listViewOutputSignals.SuspendLayout();
        ListViewItem item = new ListViewItem(realName);

        if (newVal != 0 && sigQ == SignalQuality.Ok)
        {
          item.ImageIndex = 1;
        }

        if (newVal == 0 && sigQ == SignalQuality.Ok)
        {
          item.ImageIndex = 0;
        }

        if (sigQ != SignalQuality.Ok)
        {
          item.ImageIndex = 2;
        }

        item.Tag = s;
        _listViewOutputSignals.Items.Add(item);
        _listViewOutputSignals.ResumeLayout();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Update the output values - Show selected view
    /// </summary>
    /// <param name="selectedView">The current selected view to be showed</param>
		/// <param name="gunNumber">The current selected gun</param>
    private void UpdateOutputValues(string selectedView, int gunNumber)
    {
			// The selection is read before Clear, because clearing the items loses it.
			int selIndexOld = _listViewOutputSignals.SelectedIndex;
      _listViewOutputSignals.Items.Clear();

      foreach (WaterAndAirSignal s in SpotViewProcess.CurrentEquipment.WaterAndAirSignals)
      {
        if (s.SignalType == "output" && s.Caption == selectedView && s.GunNumber == gunNumber)
        {
          if (!s.Updated)
          {
            s.UpdateValue();
          }
          this.UpdateOutputValue(s, s.RealName, s.Value, s.SignalQuality);
        }
      }

      foreach (ProcessCabinetSignal s in SpotViewProcess.CurrentEquipment.ProcessCabinetSignals)
      {
        if (s.SignalType == "output" && s.Caption == selectedView && s.GunNumber == gunNumber)
        {
          if (!s.Updated)
          {
            s.UpdateValue();
          }
          this.UpdateOutputValue(s, s.RealName, s.Value, s.SignalQuality);
        }
      }

      foreach (GunSignal s in SpotViewProcess.CurrentEquipment.GunSignals)
      {
        if (s.SignalType == "output" && s.Caption == selectedView && s.GunNumber == gunNumber)
        {
          if (!s.Updated)
          {
            s.UpdateValue();
          }
          this.UpdateOutputValue(s, s.RealName, s.Value, s.SignalQuality);
        }
      }

			// The old selection is restored only when the same gun and view are shown again. For
			// example, a refresh of gun 2 keeps the selected row, but switching to gun 3 does not.
			if ((_selectedEq == gunNumber) && (_selectedView == selectedView))
			{
				_listViewOutputSignals.SelectedIndex = selIndexOld;
			}
      // These values are stored after the comparison above, so the next refresh compares against
      // this call.
      _selectedEq = gunNumber;
      _selectedView = selectedView;
    }

    #region Shift mode functionality
    /// <summary>
    /// Sets the application mode: manual/automatic.
    /// </summary>
    internal void ShiftModeAppearance()
    {
      try
      {
        // The application mode - manual/automatic.
        bool mode = SpotViewProcess.AutoAppearance;

        // Always remove first so the handler is never attached twice.
        this._listViewOutputSignals.ItemActivate -= new EventHandler(this._onIOSignalItemClick);
        // InitializeComponent already attached the handler, and the removal above takes it off. It
        // is attached again only in automatic mode, so in manual mode item clicks raise nothing.
        if (mode)
        {
          this._listViewOutputSignals.ItemActivate += new EventHandler(this._onIOSignalItemClick);
        }
        // In manual mode the selection highlight is hidden as well.
        this._listViewOutputSignals.ShowSelection = mode;
      }
      catch (Exception)
      {
      }
    }
    #endregion

    /// <summary>
    /// Update the output values. Add items.
    /// </summary>
    /// <param name="s">Current EquipmentSignal</param>
    /// <param name="realName">The RealName of the EquipmentSignal</param>
    /// <param name="newVal">The current value of the EquipmentSignal</param>
    /// <param name="sigQ">The SignalQuality property of the EquipmentSignal</param>
    internal void UpdateOutputValue(EquipmentSignal s, string realName, float newVal, SignalQuality sigQ)
    {
      AddListViewItems(s, realName, newVal, sigQ);
    }

    /// <summary>
    /// Set the signal value
    /// </summary>
    /// <param name="choice">The selected choice</param>
    public void SetSelectedItem(double choice)
    {
      // A selected item whose Tag is an EquipmentSignal is needed here, because there is no check
      // for either being null.
      EquipmentSignal s = (_listViewOutputSignals.SelectedItem.Tag as EquipmentSignal);

			// The controller is written only when the chosen value differs from the cached one.
			// The double is narrowed to float for the write.
			if (choice != s.Value)
			{
				s.WriteToController((float)choice);
			}
    }

    /// <summary>
    /// Update the view.
    /// </summary>
    /// <param name="selectedView">The name of the selected view</param>
		/// <param name="gunNumber">The selected Gun</param>
    public void UpdateView(string selectedView, int gunNumber)
    {
      this.UpdateOutputValues(selectedView, gunNumber);
    }

    /// <summary>
    /// Update the output values - Change property for item.
    /// </summary>
    /// <param name="realName">The real name of the item to be updated</param>
    /// <param name="newVal">The new value for the item</param>
    /// <param name="sigQ">The Signal quality</param>
    public void UpdateListViewItem(string realName, float newVal, SignalQuality sigQ)
    {
      try
      {
        foreach (ListViewItem item in _listViewOutputSignals.Items)
        {
          if (String.Compare(item.Text, realName, StringComparison.Ordinal) == 0)
          {
            // Any nonzero value with good quality shows the on icon, and 0 shows off. Bad quality
            // shows the error icon.
            if ((newVal != 0) && (sigQ == SignalQuality.Ok))
            {
              item.ImageIndex = 1;
            }
            else if ((newVal != 1) && (sigQ == SignalQuality.Ok))
            {
              item.ImageIndex = 0;
            }
            else if (sigQ != SignalQuality.Ok)
            {
              item.ImageIndex = 2;
            }

            _listViewOutputSignals.Refresh();
            // Only the first item with this exact name is updated.
            break;
          }
        }
      }
      catch (Exception)
      {
      }
    }

    #region event handling
    /// <summary>
    /// Notifies Subscribers if list view item is clicked.
    /// </summary>
    public event EventHandler OnListViewItemClick;

    /// <summary>
    /// OnClick event of the list view items.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void _onIOSignalItemClick(object sender, EventArgs e)
    {
      try
      {
        // No event handling for Setup Mode.
        if (!SpotViewProcess.AutoAppearance)
        {
          // This handler can still be reached if the mode changed without ShiftModeAppearance
          // being called, so the mode is checked again here.
          return;
        }

        EquipmentSignal s = (_listViewOutputSignals.SelectedItem.Tag as EquipmentSignal);
        // The signal's type is looked up by its name in the I/O system. Any exception, for example
        // from no selection, is caught below and the click is ignored.
        SpotEventArgs spotE = new SpotEventArgs(true, s.IOSys.GetSignal(s.RealName).Type);

        // Check that the signal is connected to IOSystem.
        if (s.SignalQuality == SignalQuality.Ok)
        {
          if (OnListViewItemClick != null)
          {
            OnListViewItemClick(this, spotE);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    #endregion //event handling

    #region IDisposable Method

    /// <summary>
    /// Called by the framework to release resources, in our case - disposes objects
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      if (!this.IsDisposed)
      {
        if (disposing == true)
        {
          // Unsubscribe listview item click event handler.
          _listViewOutputSignals.ItemActivate -= new EventHandler(this._onIOSignalItemClick);
          
          if (_imageListLarge != null)
          {
              _imageListLarge.Dispose();
              _imageListLarge = null;
          }

          if (_listViewOutputSignals != null && _listViewOutputSignals.Columns != null)
          {
            for (int i = 0; i < _listViewOutputSignals.Columns.Count; i++)
            {
              if (_listViewOutputSignals.Columns[i] != null)
              {
                // dispose object
                // The column header is disposed through Columns, so _clmNameControl is only
                // cleared afterwards.
                _listViewOutputSignals.Columns[i].Dispose();
              }
            }
          }
          _clmNameControl = null;

          if (Controls != null)
          {
            for (int i = 0; i < Controls.Count; i++)
            {
              if (Controls[i] != null)
              {
                // dispose object
                // Controls holds the list view, so _listViewOutputSignals is disposed here
                // before it is nulled.
                Controls[i].Dispose();
              }
            }
          }
          _listViewOutputSignals = null;
          _resourceManager = null;
        }
        // Release unmanaged resources. If disposing is false, 
        // only the following code is executed.
        base.Dispose(disposing);
      }
    }

    #endregion
  }
}
