namespace DRAVEVIO.Robotics.Processes.Spot
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Text;

  using DRAVEVIO.Robotics;
  using DRAVEVIO.Robotics.Tps;
  using DRAVEVIO.Robotics.Controllers;
  using DRAVEVIO.Robotics.Tps.Taf;
  using DRAVEVIO.Robotics.Tps.Windows.Forms;
  using DRAVEVIO.Robotics.Tps.Resources;
  using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

  using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
  using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
  using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;

  /// <summary>
  /// Class for updating the input panel with signals.
  /// </summary>
  internal class InputPanel : TpsControl
  {
    #region private variables
    /// <summary>
    /// Variable for ResourceManager
    /// </summary>
    private TpsResourceManager _resourceManager;

    /// <summary>
    /// Variable for the height of input panel
    /// </summary>
    private int _height = 170;
    /// <summary>
    /// Variable for the width of input panel
    /// </summary>
    private int _width = 290;

    /// <summary>
    /// The list view containing all the input signals
    /// </summary>
    private ListView _listViewInputSignals;
    /// <summary>
    /// The list view column header
    /// </summary>
    private ColumnHeader _clmNameStatus;
    /// <summary>
    /// The images showing the signal states
    /// </summary>
    private ImageList _imageListLarge;
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="manager">The resource manager</param>
    /// <param name="selView">The currently selected view to be showed</param>
    /// <param name="gunNumber">The current selected gun</param>
    /// <param name="width">The width of the panel</param>
    /// <param name="height">The height of the panel</param>
    public InputPanel(TpsResourceManager manager, string selView, int gunNumber, int width, int height)
    {
      // The list view has to exist before UpdateInputValues runs, so the fields it uses are set
      // first and InitializeComponent is called before the first fill.
      _resourceManager = manager;
      _width = width;
      _height = height;
      this.InitializeComponent();
      this.UpdateInputValues(selView, gunNumber);
    }

    /// <summary>
    /// Initialize the Input Panel control
    /// </summary>
    private void InitializeComponent()
    {
      Size = new Size(_width, _height);

      _clmNameStatus = new ColumnHeader();
      _clmNameStatus.Width = this.Width;
      _clmNameStatus.Text = _resourceManager.GetString("SPOT_TXT_INPUTSIG");
      _clmNameStatus.TextAlign = HorizontalAlignment.Left;

      _imageListLarge = new System.Windows.Forms.ImageList();
      _imageListLarge.ImageSize = new System.Drawing.Size(33, 30);
      _imageListLarge.Images.Add(_resourceManager.GetImage(@"SWdigital_0_ListView.gif"));
      _imageListLarge.Images.Add(_resourceManager.GetImage(@"SWdigital_1_ListView.gif"));
      _imageListLarge.Images.Add(_resourceManager.GetImage(@"SWdigital_error_ListView.gif"));

      _listViewInputSignals = new ListView();
      _listViewInputSignals.Location = new Point(0, 0);
      _listViewInputSignals.Size = this.Size;
      _listViewInputSignals.View = View.Details;
      _listViewInputSignals.Font = TpsFont.Font11b;
      _listViewInputSignals.Columns.Add(_clmNameStatus);
      _listViewInputSignals.ShowSelection = false;
      _listViewInputSignals.Scrollable = true;
      _listViewInputSignals.Enabled = true;
      _listViewInputSignals.SmallImageList = _imageListLarge;

      this.Controls.Add(_listViewInputSignals);
    }
    
    /// <summary>
    /// Add the name, image and Tag to _listViewInputSignals
    /// </summary>
    /// <param name="s">Current EquipmentSignal</param>
    /// <param name="realName">The RealName of the EquipmentSignal</param>
    /// <param name="newVal">The current value of the EquipmentSignal</param>
    /// <param name="sigQ">The SignalQuality property of the EquipmentSignal</param>
    private void AddListViewItems(EquipmentSignal s, string realName, float newVal, SignalQuality sigQ)
    {
      try
      {
        // The icon index is the position in the image list: 0 is off, 1 is on and 2 is error,
        // matching the order the images are added in InitializeComponent.
        _listViewInputSignals.SuspendLayout();
        ListViewItem item = new ListViewItem(realName);
        // As in UpdateListViewItem, any nonzero value with good quality shows the on icon and 0
        // shows off.
        if (newVal != 0 && sigQ == SignalQuality.Ok)
        {
          item.ImageIndex = 1;
        }

        if (newVal == 0 && sigQ == SignalQuality.Ok)
        {
          item.ImageIndex = 0;
        }

        // This check comes last, so a bad quality shows the error icon whatever the value is.
        if (sigQ != SignalQuality.Ok)
        {
          item.ImageIndex = 2;
        }

        item.Tag = s;
        _listViewInputSignals.Items.Add(item);
        _listViewInputSignals.ResumeLayout();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Update the input values - Show selected view
    /// </summary>
    /// <param name="selectedView">The current selected view to be showed</param>
    /// <param name="gunNumber">The current selected gun</param>
    private void UpdateInputValues(string selectedView, int gunNumber)
    {
      // The list is rebuilt from scratch, so an item only stays listed while its signal still
      // matches the view and gun.
      _listViewInputSignals.Items.Clear();

      // Items are added in this order: water and air signals, then process cabinet signals, then
      // gun signals. Only inputs whose caption equals the view and whose gun number matches are
      // shown.
      foreach (WaterAndAirSignal s in SpotViewProcess.CurrentEquipment.WaterAndAirSignals)
      {
        if (s.SignalType == "input" && s.Caption == selectedView && s.GunNumber == gunNumber)
        {
          // The value is read from the controller only when the signal is not yet marked updated.
          // Otherwise the cached Value is shown.
          if (!s.Updated)
          {
            s.UpdateValue();
          }

          this.UpdateInputValue(s, s.RealName, s.Value, s.SignalQuality);
        }
      }

      foreach (ProcessCabinetSignal s in SpotViewProcess.CurrentEquipment.ProcessCabinetSignals)
      {
        if (s.SignalType == "input" && s.Caption == selectedView && s.GunNumber == gunNumber)
        {
          if (!s.Updated)
          {
            s.UpdateValue();
          }

          this.UpdateInputValue(s, s.RealName, s.Value, s.SignalQuality);
        }
      }

      foreach (GunSignal s in SpotViewProcess.CurrentEquipment.GunSignals)
      {
        if (s.SignalType == "input" && s.Caption == selectedView && s.GunNumber == gunNumber)
        {
          if (!s.Updated)
          {
            s.UpdateValue();
          }

          this.UpdateInputValue(s, s.RealName, s.Value, s.SignalQuality);
        }
      }
    }

    /// <summary>
    /// Update the input values. Add items.
    /// </summary>
    /// <param name="s">Current EquipmentSignal</param>
    /// <param name="realName">The RealName of the EquipmentSignal</param>
    /// <param name="newVal">The current value of the EquipmentSignal</param>
    /// <param name="sigQ">The SignalQuality property of the EquipmentSignal</param>
    internal void UpdateInputValue(EquipmentSignal s, string realName, float newVal, SignalQuality sigQ)
    {
      AddListViewItems(s, realName, newVal, sigQ);
    }

    /// <summary>
    /// Update the view.
    /// </summary>
    /// <param name="selectedView">The name of the selected view</param>
    /// <param name="gunNumber">The selected Gun</param>
    public void UpdateView(string selectedView, int gunNumber)
    {
      this.UpdateInputValues(selectedView, gunNumber);
    }

    /// <summary>
    /// Update the input values. Change property for item.
    /// </summary>
    /// <param name="realName">The real name of the item to be updated</param>
    /// <param name="newVal">The new value for the item</param>
    /// <param name="sigQ">The Signal quality</param>
    public void UpdateListViewItem(string realName, float newVal, SignalQuality sigQ)
    {
      try
      {
        // Items are matched by exact, case-sensitive name, and only the first match is changed.
        foreach (ListViewItem item in _listViewInputSignals.Items)
        {
          if (String.Compare(item.Text, realName, StringComparison.Ordinal) == 0)
          {
            // As in AddListViewItems, any nonzero value with good quality shows the on icon here.
            // For example, 0.5 shows on, and 0 shows off.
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

            _listViewInputSignals.Refresh();
            break;
          }
        }
      }
      catch (Exception)
      {
      }
    }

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
          if (_imageListLarge != null)
          {
            _imageListLarge.Dispose();
            _imageListLarge = null;
          }

          if (_listViewInputSignals != null && _listViewInputSignals.Columns != null)
          {
            for (int i = 0; i < _listViewInputSignals.Columns.Count; i++)
            {
              if (_listViewInputSignals.Columns[i] != null)
              {
                // dispose
                // The column header is disposed through the Columns collection, so
                // _clmNameStatus is only cleared afterwards.
                _listViewInputSignals.Columns[i].Dispose();
              }
            }
          }

          _clmNameStatus = null;

          if (Controls != null)
          {
            for (int i = 0; i < Controls.Count; i++)
            {
              if (Controls[i] != null)
              {
                // dispose object
                // Controls holds the list view, so this also disposes _listViewInputSignals
                // before the field is cleared.
                Controls[i].Dispose();
              }
            }
          }

          _listViewInputSignals = null;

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
