using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;
using PictureBox = DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox;

namespace DRAVEVIO.Robotics.Processes.Spot
{
  /// <summary>
  /// Handles I/O Signals
  /// </summary>
  internal class ProcessIOStatus : TpsControl
  {

    #region Fields
    /// <summary>
    /// the Spot equipment part of the robot system
    /// </summary>
    private SpotSystem _spotSystem;
    /// <summary>
    /// the resource manager used in this view
    /// </summary>
    private TpsResourceManager _resourceManager;

    /// <summary>
    /// group for signals in welcome view
    /// </summary>
    private GroupBox _groupBox;

    /// <summary>
    /// the dialog that handles all I/O signals
    /// </summary>
    SpotViewProcess _spotViewProcessSignals;

    /// <summary>
    /// picture box for equipment ok
    /// </summary>
    private PictureBox _imageEquipOK;

    /// <summary>
    /// label for picture box of equipment ok
    /// </summary>
    private TpsLabel _lblEquipOK;

    /// <summary>
    /// label of last status equipment ok
    /// </summary>
    private TpsLabel _lblEquipStatus;

    /// <summary>
    /// constant for spot gun image position
    /// </summary>
    private Point _imageEquipOK_SinglePos;

    /// <summary>
    /// constant for spot gun image move to left position
    /// </summary>
    private Point _imageEquipOK_LeftPos;

    /// <summary>
    /// picturebox for equipment ok on second gun
    /// </summary>
    private PictureBox _imageEquipOK_2;

    /// <summary>
    /// label for picture box of equipment ok 2
    /// </summary>
    private TpsLabel _lblEquipOK_2;

    /// <summary>
    /// label of last status equipment ok 2
    /// </summary>
    private TpsLabel _lblEquipStatus_2;

    /// <summary>
    /// picturebox for equipment ok on third gun
    /// </summary>
    private PictureBox _imageEquipOK_3;

    /// <summary>
    /// label for picture box of equipment ok 3
    /// </summary>
    private TpsLabel _lblEquipOK_3;

    /// <summary>
    /// label of last status equipment ok 3
    /// </summary>
    private TpsLabel _lblEquipStatus_3;

    /// <summary>
    /// picturebox for equipment ok on fourth gun
    /// </summary>
    private PictureBox _imageEquipOK_4;

    /// <summary>
    /// label for picture box of equipment ok 4
    /// </summary>
    private TpsLabel _lblEquipOK_4;

    /// <summary>
    /// label of last status equipment ok 4
    /// </summary>
    private TpsLabel _lblEquipStatus_4;

    /// <summary>
    /// button for view ProcessIO signals
    /// </summary>
    private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlPicButtonEx _btnProcessIO;

    /// <summary>
    /// equipment 1 whose informations is displayed
    /// </summary>
    private Equipment _eq1;

    /// <summary>
    /// equipment 2 whose informations is displayed
    /// </summary>
    private Equipment _eq2;

    /// <summary>
    /// equipment 3 whose informations is displayed
    /// </summary>
    private Equipment _eq3;

    /// <summary>
    /// equipment 4 whose informations is displayed
    /// </summary>
    private Equipment _eq4;

    /// <summary>
    /// variable to store previous gun no, set to undefined value initially
    /// </summary>
    private int _eq1No = -1;

    /// <summary>
    /// variable to store previous gun no, set to undefined value initially
    /// </summary>
    private int _eq2No = -1;

    /// <summary>
    /// variable to store previous gun no, set to undefined value initially
    /// </summary>
    private int _eq3No = -1;

    /// <summary>
    /// variable to store previous gun no, set to undefined value initially
    /// </summary>
    private int _eq4No = -1;
    /// <summary>
    /// flag to check active gun changed, used for first gun
    /// </summary>
    private bool _eq1Changed;

    /// <summary>
    /// flag to check active gun changed, used for second gun
    /// </summary>
    private bool _eq2Changed;

    /// <summary>
    /// flag to check active gun changed, used for third gun
    /// </summary>
    private bool _eq3Changed;

    /// <summary>
    /// flag to check active gun changed, used for fourth gun
    /// </summary>
    private bool _eq4Changed;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="spotSys">input parameter to the spot system</param>
    /// <param name="manager">input parameter to the resource manager</param>
    public ProcessIOStatus(SpotSystem spotSys, TpsResourceManager manager)
    {
      // The resource manager must be stored before InitializeComponent runs, because it reads the
      // group title and the images through it.
      _spotSystem = spotSys;
      _resourceManager = manager;
      InitializeComponent();
      // The extra guns are built after the first because they copy its size, image, font, colour
      // and label alignment.
      InitializeAdditionalGuns();
      // The first refresh runs in the constructor, so the panel shows the current guns as soon as
      // it is created.
      UpdateSignals();
    }

    #endregion

    #region Private methods
    /// <summary>
    /// method to initialize components
    /// </summary>
    private void InitializeComponent()
    {
      _imageEquipOK_SinglePos = new Point(42, 37);
      _imageEquipOK_LeftPos = new Point(6, 37);
      _groupBox = new GroupBox();
      _imageEquipOK = new PictureBox();
      _btnProcessIO = new Tps.Controls.TpsCtrlPicButtonEx();
      _lblEquipOK = new TpsLabel();
      _lblEquipStatus = new TpsLabel();

      _groupBox.Title = _resourceManager.GetString("SPOTDSK_TXT_EQUIPMENT");
      _groupBox.Size = new Size(197, 88);
      _groupBox.Controls.Add(_lblEquipOK);
      _groupBox.Controls.Add(_imageEquipOK);
      _groupBox.Controls.Add(_btnProcessIO);

      //Create the picture boxes
      _imageEquipOK.Size = _resourceManager.GetImage("spotWarningSign32.png").Size;
      _imageEquipOK.Image = _resourceManager.GetImage("spotWarningSign32.png");
      _imageEquipOK.Location = new Point(6, 37);

      //Create the labels
      _lblEquipOK.Font = TpsFont.Font8b;
      _lblEquipOK.ForeColor = System.Drawing.Color.Black;
      _lblEquipOK.Location = new Point(_imageEquipOK_LeftPos.X + 22, _imageEquipOK_LeftPos.Y);
      _lblEquipOK.Size = new System.Drawing.Size(11, 11);
      _lblEquipOK.Text = "1";
      _lblEquipOK.TextAlignment = ContentAlignment.TopLeft;
      _lblEquipOK.Visible = false;

      _btnProcessIO.Location = new Point(125, 28);
      _btnProcessIO.Size = new Size(48, 48);
      _btnProcessIO.UpImage = _resourceManager.GetImage("SwIO_up48.png");
      _btnProcessIO.DownImage = _resourceManager.GetImage("SwIO_dn48.png");
      _btnProcessIO.BorderStyle = BorderStyle.None;
      _btnProcessIO.Click += new EventHandler(ProcessSignalsClicked);

      // Add controls to form:
      this.Controls.Add(_groupBox);

      this.BackColor = System.Drawing.Color.White;
      this.Size = new Size(197, 88);

    }

    /// <summary>
    /// Initializes the components for additional connected guns
    /// </summary>
    private void InitializeAdditionalGuns()
    {
      // With more than one active gun, the first icon moves from x 42 to x 6 and its number label
      // is shown while gun 1 has equipment. This leaves room for the other icons to its right.
      if (SpotViewStatus.ActiveGunNumbers.Count > 1)
      {
        this.MoveFirstGunLeft();
      }

      //gun2
      _imageEquipOK_2 = new PictureBox();
      _lblEquipOK_2 = new TpsLabel();
      _lblEquipStatus_2 = new TpsLabel();

      // Pictureboxes:
      _imageEquipOK_2.Size = _imageEquipOK.Size;
      // Guns 2 to 4 start with the same warning image as gun 1, until AddImage assigns their own
      // image.
      _imageEquipOK_2.Image = _imageEquipOK.Image;
      // The icons sit 32 px apart and each number label sits 22 px right of its icon. Gun icons
      // fall at x 6, 38, 70 and 102, and their labels at x 28, 60, 92 and 124.
      _imageEquipOK_2.Location = new System.Drawing.Point(_imageEquipOK_LeftPos.X + 32, _imageEquipOK_LeftPos.Y);
      _imageEquipOK_2.Visible = SpotViewStatus.ActiveGunNumbers.Contains(2);

      // Labels:
      _lblEquipOK_2.Font = _lblEquipOK.Font;
      _lblEquipOK_2.ForeColor = _lblEquipOK.ForeColor;
      _lblEquipOK_2.Text = "2";
      _lblEquipOK_2.Size = _lblEquipOK.Size;
      _lblEquipOK_2.Location = new Point(_imageEquipOK_2.Location.X + 22, _imageEquipOK_2.Location.Y);
      _lblEquipOK_2.TextAlignment = _lblEquipOK.TextAlignment;
      _lblEquipOK_2.Visible = SpotViewStatus.ActiveGunNumbers.Contains(2);

      // Add controls to group box:
      _groupBox.Controls.Add(_lblEquipOK_2);
      _groupBox.Controls.Add(_imageEquipOK_2);

      //gun3
      _imageEquipOK_3 = new PictureBox();
      _lblEquipOK_3 = new TpsLabel();
      _lblEquipStatus_3 = new TpsLabel();

      // Pictureboxes:
      _imageEquipOK_3.Size = _imageEquipOK.Size;
      _imageEquipOK_3.Image = _imageEquipOK.Image;
      _imageEquipOK_3.Location = new Point(_imageEquipOK_2.Location.X + 32, _imageEquipOK_2.Location.Y);
      _imageEquipOK_3.Visible = SpotViewStatus.ActiveGunNumbers.Contains(3);

      // Labels:
      _lblEquipOK_3.Font = _lblEquipOK.Font;
      _lblEquipOK_3.ForeColor = _lblEquipOK.ForeColor;
      _lblEquipOK_3.Text = "3";
      _lblEquipOK_3.Size = _lblEquipOK.Size;
      _lblEquipOK_3.Location = new Point(_imageEquipOK_3.Location.X + 22, _imageEquipOK_3.Location.Y);
      _lblEquipOK_3.TextAlignment = _lblEquipOK.TextAlignment;
      _lblEquipOK_3.Visible = SpotViewStatus.ActiveGunNumbers.Contains(3);

      // Add controls to group box:
      _groupBox.Controls.Add(_lblEquipOK_3);
      _groupBox.Controls.Add(_imageEquipOK_3);

      //gun4
      _imageEquipOK_4 = new PictureBox();
      _lblEquipOK_4 = new TpsLabel();
      _lblEquipStatus_4 = new TpsLabel();

      // Pictureboxes:
      _imageEquipOK_4.Size = _imageEquipOK.Size;
      _imageEquipOK_4.Image = _imageEquipOK.Image;
      _imageEquipOK_4.Location = new System.Drawing.Point(_imageEquipOK_3.Location.X + 32, _imageEquipOK_3.Location.Y);
      _imageEquipOK_4.Visible = SpotViewStatus.ActiveGunNumbers.Contains(4);

      // Labels:
      _lblEquipOK_4.Font = _lblEquipOK.Font;
      _lblEquipOK_4.ForeColor = _lblEquipOK.ForeColor;
      _lblEquipOK_4.Text = "4";
      _lblEquipOK_4.Size = _lblEquipOK.Size;
      _lblEquipOK_4.Location = new System.Drawing.Point(_imageEquipOK_4.Location.X + 22, _imageEquipOK_4.Location.Y);
      _lblEquipOK_4.TextAlignment = _lblEquipOK.TextAlignment;
      _lblEquipOK_4.Visible = SpotViewStatus.ActiveGunNumbers.Contains(4);

      // Add controls to group box:
      _groupBox.Controls.Add(_lblEquipOK_4);
      _groupBox.Controls.Add(_imageEquipOK_4);

      //Last
      _btnProcessIO.Location = new Point(140, 28);

    }



    /// <summary>
    /// set location of first gun image to the initial position given in constant
    /// </summary>
    private void MoveFirstGunToInitialPos()
    {
      _imageEquipOK.Location = _imageEquipOK_SinglePos;
      _lblEquipOK.Location = new Point(_imageEquipOK_SinglePos.X + 22, _imageEquipOK_SinglePos.Y);
      _lblEquipOK.Visible = false;
    }

    /// <summary>
    /// shifts location of first gun to left
    /// </summary>
    private void MoveFirstGunLeft()
    {
      _imageEquipOK.Location = _imageEquipOK_LeftPos;
      _lblEquipOK.Location = new Point(_imageEquipOK_LeftPos.X + 22, _imageEquipOK_LeftPos.Y);
      _lblEquipOK.Visible = Eq1 != null;
    }

    /// <summary>
    /// Adds an image and a text to a picturebox
    /// </summary>
    /// <param name="newVal">The new equipment value</param>
    /// <param name="pic">The picturebox</param>
    /// <param name="lbl">The label of the pictureBox</param>
    /// <param name="sigQ">Signal quality</param>
    private void AddImage(float newVal,
      PictureBox pic,
      TpsLabel lbl,
      SignalQuality sigQ)
    {
      try
      {

        // The tag holds the last value drawn with good quality, so the image is only reloaded
        // when the value or the quality changes; any other quality clears it. For 0 and 1 the
        // two string forms match in any culture.
        if (pic.Tag == null || sigQ != SignalQuality.Good || pic.Tag.ToString() != newVal.ToString(CultureInfo.InvariantCulture.NumberFormat))
        {
          // tag is used to make sure that the image is only updated when changed
          pic.Tag = sigQ == SignalQuality.Good ? (object)newVal : null;
          // A value of 1 with good quality shows the ok image and 0 shows the warning sign. Any
          // signal quality other than good shows the error image. A good-quality value other than
          // 0 or 1 leaves the image unchanged but still updates the tag.
          if (newVal == 1 && sigQ == SignalQuality.Good)
          {
            pic.Image = _resourceManager.GetImage("SW_ok.png");
          }
          else if (newVal == 0 && sigQ == SignalQuality.Good)
          {
            pic.Image = _resourceManager.GetImage("spotWarningSign32.png");
          }
          else if (sigQ != SignalQuality.Good)
          {
            pic.Image = _resourceManager.GetImage("SWdigital_error.gif");

          }
        }

      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Updates the status and value of a signal
    /// </summary>
    /// <param name="s">input parameter</param>
    internal void UpdateStatusValue(StatusSignal s)
    {
      try
      {
        // A signal already marked as updated is not read again.
        if (!s.Updated)
        {
          s.UpdateValue();
        }
      }
      catch (Exception)
      {
        throw;
      }
    }
    /// <summary>
    /// Updates the Gui accordingly
    /// </summary>
    private void UpdateGui()
    {
      try
      {
        if (Eq1 != null)
        {
          // Only guns flagged as changed push their signals. The flag is cleared first, so a later
          // UpdateGui does not repeat the work until the gun changes again.
          if (_eq1Changed)
          {
            _eq1Changed = false;
            foreach (StatusSignal s in Eq1.StatusSignals)
            {
              // UpdateGunValue ignores every signal except the one whose default name ends with
              // "equipment_ok".
              UpdateGunValue(s.RealName, s.DefaultName, s.Value, 1, s.SignalQuality);
            }
          }
        }

        if (Eq2 != null)
        {
          if (_eq2Changed)
          {
            _eq2Changed = false;
            foreach (StatusSignal s in Eq2.StatusSignals)
            {
              UpdateGunValue(s.RealName, s.DefaultName, s.Value, 2, s.SignalQuality);
            }
          }
        }

        if (Eq3 != null)
        {
          if (_eq3Changed)
          {
            _eq3Changed = false;
            foreach (StatusSignal s in Eq3.StatusSignals)
            {
              UpdateGunValue(s.RealName, s.DefaultName, s.Value, 3, s.SignalQuality);
            }
          }
        }

        if (Eq4 != null)
        {
          if (_eq4Changed)
          {
            _eq4Changed = false;
            foreach (StatusSignal s in Eq4.StatusSignals)
            {
              UpdateGunValue(s.RealName, s.DefaultName, s.Value, 4, s.SignalQuality);
            }
          }
        }

        // Visibility and layout are recalculated on every call, even when no gun has changed.
        UpdateSignalVisibility();

      }
      catch (Exception)
      {
      }
    }
    #endregion

    #region Public properties

    /// <summary>
    /// Property to get equipment 1
    /// </summary>
    public Equipment Eq1
    {
      get
      {
        return _eq1;
      }
    }

    /// <summary>
    /// Property to get equipment 2
    /// </summary>
    public Equipment Eq2
    {
      get
      {
        return _eq2;
      }
    }

    /// <summary>
    /// Property to get equipment 3
    /// </summary>
    public Equipment Eq3
    {
      get
      {
        return _eq3;
      }
    }

    /// <summary>
    /// Property to get equipment 4
    /// </summary>
    public Equipment Eq4
    {
      get
      {
        return _eq4;
      }
    }

    #endregion

    #region EventHandlers
    /// <summary>
    /// Eventhandler process signals clicked
    /// </summary>
    /// <param name="sender">input parameter, unused</param>
    /// <param name="e">input parameter, unused</param>
    private void ProcessSignalsClicked(object sender, EventArgs e)
    {
      try
      {
        Cursor.Current = Cursors.WaitCursor;
        // Any earlier signal dialog is disposed before a new one is opened, so only one instance
        // exists at a time.
        if (_spotViewProcessSignals != null)
        {
          _spotViewProcessSignals.Dispose();
          _spotViewProcessSignals = null;

        }
        _spotViewProcessSignals = new SpotViewProcess(_spotSystem, _resourceManager);
        _spotViewProcessSignals.Closing += new CancelEventHandler(OnSpotDialogClosing);
        // The dialog is shown on the grandparent control, which is the host of this panel.
        _spotViewProcessSignals.ShowMe(Parent.Parent);
      }
      catch (Exception exc)
      {
        // The exception text is inserted into the localized message, so the cause of the failure
        // is visible on the pendant.
        GTPUMessageBox.Show(
          Parent.Parent,
          null,
                  string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
          _resourceManager.GetString("SPOT_MSGBOX_TXT_ERROPENVIEW"), exc.Message),
          _resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
          MessageBoxIcon.Error,
          MessageBoxButtons.OK,
          new object[0]);
      }
      finally
      {
        // The cursor is restored even when opening the dialog fails.
        Cursor.Current = Cursors.Default;
      }
    }
    /// <summary>
    /// EventHandler OnSpotDialogClosing
    /// </summary>
    /// <param name="sender">object sender</param>
    /// <param name="args">class containing status information </param>
    private void OnSpotDialogClosing(object sender, CancelEventArgs args)
    {
      GTPUMasterDialog dialog = (GTPUMasterDialog)sender;
      if (dialog != null)
      {
        // The handler is detached before CloseMe, so a Closing event raised again during closing
        // does not run this handler a second time.
        dialog.Closing -= new CancelEventHandler(OnSpotDialogClosing);

        dialog.CloseMe();

        if (dialog != null)
        {
          dialog.Dispose();
          dialog = null;
        }
      }
    }
    #endregion
    ///<summary>
    /// method to update gun signal visibility status
    ///</summary>
    internal void UpdateSignalVisibility()
    {
      try
      {
        // Visibility follows whether equipment was resolved for the slot, not the active gun list
        // itself. Slot 1's label is then set again by the move methods below.
        _imageEquipOK.Visible = Eq1 == null ? false : true;
        _lblEquipOK.Visible = _imageEquipOK.Visible;
        // With exactly one active gun, the icon is centred at x 42 and its number label is hidden.
        // A count of zero takes the left layout.
        if (SpotViewStatus.ActiveGunNumbers.Count == 1)
        {
          this.MoveFirstGunToInitialPos();
        }
        else
        {
          this.MoveFirstGunLeft();
        }
        _imageEquipOK_2.Visible = Eq2 == null ? false : true;
        _lblEquipOK_2.Visible = _imageEquipOK_2.Visible;
        _imageEquipOK_3.Visible = Eq3 == null ? false : true;
        _lblEquipOK_3.Visible = _imageEquipOK_3.Visible;
        _imageEquipOK_4.Visible = Eq4 == null ? false : true;
        _lblEquipOK_4.Visible = _imageEquipOK_4.Visible;
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Updates the image of a gun from its equipment ok signal
    /// </summary>
    internal void UpdateGunValue(string realName,
      string defaultName,
      float newVal,
      int choice,
      SignalQuality sigQ)
    {
      try
      {
        // The choice selects the gun slot from 1 to 4. Any other value changes nothing.
        if (choice == 1)
        {
          if ((defaultName.EndsWith("equipment_ok", StringComparison.Ordinal)))
          {
            AddImage(newVal, _imageEquipOK, _lblEquipStatus, sigQ);
          }
        }
        else if (choice == 2)
        {
          if (defaultName.EndsWith("equipment_ok", StringComparison.Ordinal))
          {
            AddImage(newVal, _imageEquipOK_2, _lblEquipStatus_2, sigQ);
          }
        }
        if (choice == 3)
        {
          if (defaultName.EndsWith("equipment_ok", StringComparison.Ordinal))
          {
            AddImage(newVal, _imageEquipOK_3, _lblEquipStatus_3, sigQ);
          }
        }
        if (choice == 4)
        {
          if (defaultName.EndsWith("equipment_ok", StringComparison.Ordinal))
          {
            AddImage(newVal, _imageEquipOK_4, _lblEquipStatus_4, sigQ);
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Updates Signals in ProcessIO
    /// </summary>
    internal void UpdateSignals()
    {
      try
      {
        // Setting every previous gun number to -1 makes each active gun count as changed. Its
        // equipment is then looked up again, its status signals are subscribed and read, and its
        // image is redrawn.
        _eq1No = -1;
        _eq2No = -1;
        _eq3No = -1;
        _eq4No = -1;
        UpdateStatusValues();
        UpdateGui();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// method to update status values for all gun signals
    /// </summary>
    internal void UpdateStatusValues()
    {
      List<int> gunNumbers = SpotViewStatus.ActiveGunNumbers;
      // The indexer returns the gun number itself. For example, if the list holds 1 and 3, gun 1
      // passes 1, gun 2 passes -1, and gun 3 passes 3. A null or empty list gives -1 for every
      // gun.
      this.UpdateStatusValues(gunNumbers != null && gunNumbers.Contains(1) ? gunNumbers[gunNumbers.IndexOf(1)] : -1, _eq1No, ref _eq1No, ref _eq1Changed, ref _eq1);
      this.UpdateStatusValues(gunNumbers != null && gunNumbers.Contains(2) ? gunNumbers[gunNumbers.IndexOf(2)] : -1, _eq2No, ref _eq2No, ref _eq2Changed, ref _eq2);
      this.UpdateStatusValues(gunNumbers != null && gunNumbers.Contains(3) ? gunNumbers[gunNumbers.IndexOf(3)] : -1, _eq3No, ref _eq3No, ref _eq3Changed, ref _eq3);
      this.UpdateStatusValues(gunNumbers != null && gunNumbers.Contains(4) ? gunNumbers[gunNumbers.IndexOf(4)] : -1, _eq4No, ref _eq4No, ref _eq4Changed, ref _eq4);
    }

    /// <summary>
    /// method to update status values for a gun signals
    /// </summary>
    /// <param name="newGunNumber">new gun number</param>
    /// <param name="previousGunNumber">previous gun number</param>
    /// <param name="gunNumber">gun number status</param>
    /// <param name="gunChanged">changed to new gun</param>
    /// <param name="equipment">equipment to be updated</param>
    private void UpdateStatusValues(int newGunNumber, int previousGunNumber, ref int gunNumber, ref bool gunChanged, ref Equipment equipment)
    {
      try
      {
        // The previous number is passed by value before the same field is updated through the ref
        // parameter. The comparison therefore sees the old value.
        if (newGunNumber != previousGunNumber)
        {
          gunChanged = true;
          gunNumber = newGunNumber;
        }
        // A newly active gun is bound to the first equipment whose GunNumber matches it. If no
        // equipment matches, the field keeps whatever it held before.
        if (newGunNumber != -1 && gunChanged)
        {
          foreach (Equipment eq in _spotSystem.Equipments)
          {
            if (eq.GunNumber == newGunNumber)
            {
              equipment = eq;
              equipment.SubscribeStatusSignals();
              break;
            }
          }
        }
        else if (gunChanged || newGunNumber == -1)
        {
          equipment = null;
        }
        // Signals are read only when the gun has changed, and only those not already marked as
        // updated. Later value changes arrive through UpdateGuiWhenStatusSignalChange.
        if (equipment != null && gunChanged)
        {
          foreach (StatusSignal s in equipment.StatusSignals)
          {
            if (!s.Updated)
            {
              s.UpdateValue();
            }
          }
        }
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Updates gun values in gui when a status signal changes.
    /// </summary>
    /// <param name="sender">The status signal.</param>
    /// <param name="e">The event arguments.</param>
    internal void UpdateGuiWhenStatusSignalChange(object sender, DataEventArgs e)
    {
      try
      {
        StatusSignal currentStatusSignal = (StatusSignal)sender;
        // The event value is used as the gun slot number for the signal that raised it.
        UpdateGunValue( currentStatusSignal.RealName,
                        currentStatusSignal.DefaultName,
                        currentStatusSignal.Value,
                        e.Value,
                        currentStatusSignal.SignalQuality);
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// Updates gun values in gui when a guns changes.
    /// </summary>
    /// <param name="sender">The active gun.</param>
    /// <param name="e">The event arguments.</param>
    internal void UpdateGuiWhenGunChanged(object sender, EventArgs e)
    {
      try
      {
        UpdateGui();
      }
      catch (Exception)
      {
      }

    }
    /// <summary>
    /// Helper method to Update Label Text.
    /// </summary>
    /// <param name="lbl">TpsLabel whose text to be updated</param>
    /// <param name="newText">New Text</param>
    internal static void AddLabelText(TpsLabel lbl, string newText)
    {
      try
      {
        // The text is assigned only when it differs, which avoids repainting an unchanged label.
        if (lbl.Text != newText)
        {
          lbl.Text = newText;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Disposing the control ProcessIO Status
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // This guard makes a second Dispose call do nothing.
      if (!this.IsDisposed)
      {
        if (disposing)
        {
          if (_groupBox != null)
          {
            // Each child of the group box is disposed before the group box itself.
            for (int i = 0; i < _groupBox.Controls.Count; i++)
            {
              if (_groupBox.Controls[i] != null)
              {
                _groupBox.Controls[i].Dispose();
              }
            }
            _groupBox.Dispose();
            _groupBox = null;
          }
          // The references are dropped so that the equipment and resources are not held by a
          // disposed panel.
          _eq1 = null;
          _eq2 = null;
          _eq3 = null;
          _eq4 = null;
          _imageEquipOK = null;
          _lblEquipOK = null;
          _imageEquipOK_2 = null;
          _lblEquipOK_2 = null;
          _imageEquipOK_3 = null;
          _lblEquipOK_3 = null;
          _imageEquipOK_4 = null;
          _lblEquipOK_4 = null;
          _spotSystem = null;
          _resourceManager = null;
        }
        base.Dispose(disposing);
      }
    }
  }
}
