/*
 * Shows every RAPID data instance of one data type found in a task in a three-column list view
 * (name, value, module), and reports which row the user activates. The constructor and UpdateView
 * both go through AddListViewItems, which disposes the old row tags, clears the rows, lets
 * SearchForAllData query the controller and add rows, and then sorts them. Array data are expanded
 * into one row per element, named like "name{3}", and MakeItems supplies the element count. On
 * activation, SetActiveListViewItemProperties splits the row text back into instance name and
 * index and stores value and module, and then the ItemActivate event fires. A second activation of
 * the same row text also fires ListViewItemDoubleClick.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
    using DRAVEVIO.Robotics.Controllers.RapidDomain;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using TpsListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
    using TpsListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
    using TpsColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;

#pragma warning disable 1591

    /// <summary>
    /// This class provides a listview containing the RAPID data of a given data type. 
    /// </summary>
    /// <seealso cref="DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl" />
    internal class SpotData : TpsControl
    {
        #region private fields

        /// <summary>
        /// Fields
        /// </summary>
        private TpsResourceManager _resourceManager;
        private TpsListView _lvData;
        private TpsColumnHeader _clmData, _clmCurrent, _clmModule;
        /// <summary>
        /// Row captured at the last activation; the control disposes it in Dispose.
        /// </summary>
        private TpsListViewItem _selectedLVItem;
        /// <summary>
        /// One-based element index parsed from a row text such as "name{3}". Activating a row
        /// without braces leaves it unchanged, so it can still hold an earlier row's index.
        /// </summary>
        private int _rapidDataIndex;
        /// <summary>
        /// Static, so this value text is shared by every instance and reflects the last activation
        /// in any of them.
        /// </summary>
        private static string _tagInfo;
        private string _instanceName, _rapidDataTypeName, _moduleName;
        /// <summary>
        /// Parallel lists: entry i of the name list and entry i of the type list describe the same
        /// record component. Both are replaced by new lists for each listed symbol.
        /// </summary>
        private ArrayList _recordDataName;
        private ArrayList _recordDataType;
        /// <summary>
        /// Position of the last activated row, which UpdateView uses to reselect a row after
        /// reloading.
        /// </summary>
        private int _lastClickedindex;
        /// <summary>
        /// These defaults are replaced by the constructor arguments before InitializeComponent
        /// sizes the control.
        /// </summary>
        private int _width = 640;
        private int _height = 100;
        /// <summary>
        /// Text of the last activated row. It stays empty until the first activation, which keeps
        /// the first activation from counting as a double click.
        /// </summary>
        private string _lastClickedItem = String.Empty;
        #endregion

        #region Event

        /// <summary>  
        /// Event to handle LVI double-click  
        /// </summary>  
        public EventHandler ListViewItemDoubleClick;

        /// <summary>  
        /// Event to handle LVI return key  
        /// </summary>  
        public EventHandler ItemActivate;

        #endregion

        #region Constructors

        /// <summary>
        /// Initial member Constructor
        /// </summary>
        /// <param name="manager">Object representing TPS resource manager</param>
        /// <param name="selectedTask">Parameter to hold the information about the current task at the context</param>
        /// <param name="rapidDataType">Parameter to hold the data type name</param>
        /// <param name="width">Parameter to hold the width</param>
        /// <param name="height">Parameter to hold the height</param>
        public SpotData(TpsResourceManager manager, string selectedTask, string rapidDataType, int width, int height)
        {
            this._resourceManager = manager;
            this._width = width;
            this._height = height;
            // The list view and its columns must exist before loading, because loading adds items
            // to _lvData.
            InitializeComponent();

            UpdateListViewItems(selectedTask, rapidDataType);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the Selected Item Object
        /// </summary>
        public TpsListViewItem SelectedItem
        {
            get
            {
                return this._selectedLVItem;
            }
        }

        /// <summary>
        /// Gets the InstanceName
        /// </summary>
        public string InstanceName
        {
            get
            {
                return this._instanceName;
            }
        }

        /// <summary>
        /// Gets the RecordDataName
        /// </summary>
        public ArrayList RecordDataName
        {
            get
            {
                // Returns the list itself. A reload assigns a new list, so a reference taken
                // earlier keeps the older contents.
                return this._recordDataName;
            }
        }

        /// <summary>
        /// Gets the DataTypeName
        /// </summary>
        public string DataTypeName
        {
            get
            {
                // Holds the type name of the last symbol listed by the most recent search.
                return this._rapidDataTypeName;
            }
        }

        /// <summary>
        /// Gets the RecordDataType
        /// </summary>
        public ArrayList RecordDataType
        {
            get
            {
                return this._recordDataType;
            }
        }

        /// <summary>
        /// Gets the ModuleName
        /// </summary>
        public string ModuleName
        {
            get
            {
                return this._moduleName;
            }
        }

        /// <summary>
        /// Gets the DataIndex
        /// </summary>
        public int DataIndex
        {
            get
            {
                // Meaningful only after an array element row was activated; otherwise it is 0 or
                // an earlier index.
                return this._rapidDataIndex;
            }
        }

        /// <summary>
        /// Gets or sets the TagInfo
        /// </summary>
        public static string TagInfo
        {
            get
            {
                return SpotData._tagInfo;
            }

            set
            {
                // Written by SetActiveListViewItemProperties with the activated row's value text.
                SpotData._tagInfo = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Update Listview
        /// </summary>
        /// <param name="selectedTask">Parameter to hold the information about the current task at the context</param>
        /// <param name="rapidDataType">Parameter to hold the data type name</param>
        internal void UpdateView(string selectedTask, string rapidDataType)
        {
            // A reload runs the full cycle of disposing tags, clearing, searching and sorting.
            this.AddListViewItems(selectedTask, rapidDataType);
            if (!string.IsNullOrEmpty(this._lastClickedItem))
            {
                // Selection is restored by position, not by text. After a reload that adds or
                // removes rows, the same index can select a different row.
                this._lvData.SelectedIndex = this._lastClickedindex;
            }
            this.Refresh();
        }

        internal static void ShiftModeAppearance()
        {
        }

        #endregion

        #region Private Methods   

        /// <summary>
        /// Initializes the list view and its columns
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new Size(this._width, this._height);

            // Creating new column  
            this._clmData = new TpsColumnHeader();
            this._clmData.Text = _resourceManager.GetString("SPOT_COMMON_TXT_NAME");
            this._clmData.Width = 220;
            this._clmData.TextAlign = HorizontalAlignment.Left;

            this._clmCurrent = new TpsColumnHeader();
            this._clmCurrent.Text = _resourceManager.GetString("SPOT_COMMON_TXT_VALUE");
            this._clmCurrent.Width = 240;
            this._clmCurrent.TextAlign = HorizontalAlignment.Left;

            this._clmModule = new TpsColumnHeader();
            this._clmModule.Text = _resourceManager.GetString("SPOT_COMMON_TXT_MODULE");
            this._clmModule.Width = 180;
            this._clmModule.TextAlign = HorizontalAlignment.Left;

            // Creating new TPSListView  
            this._lvData = new TpsListView();
            this._lvData.Location = new System.Drawing.Point(0, 0);
            this._lvData.Size = this.Size;
            this._lvData.View = View.Details;
            this._lvData.SelectionEnabledOverScrollbuttons = true;
            this._lvData.ShowSelection = true;
            this._lvData.ShowNumberOfItems = true;
            this._lvData.ForeColor = Color.Green;

            // Populate the ListView
            this._lvData.Columns.Add(this._clmData);
            this._lvData.Columns.Add(this._clmCurrent);
            this._lvData.Columns.Add(this._clmModule);

            this._lvData.ItemActivate += new EventHandler(this._lvData_ItemActivate);
            this._lvData.ItemActivate += new EventHandler(this._lvData_DoubleClick);

            this.Controls.Add(this._lvData);
        }

        /// <summary>
        /// Set the LVI object properties
        /// </summary>
        private void SetActiveListViewItemProperties()
        {
            // Any failure, such as having no selected row, is swallowed. Fields set before the
            // failing step keep their new values, and later fields keep their old ones.
            try
            {
                this._selectedLVItem = this._lvData.SelectedItem;
                // Array element rows end with a closing brace. For "weld{12}": length 8,
                // braceIndex 4, Substring(5, 8-4-2) gives "12", and the name is "weld".
                if (this._lvData.SelectedItem.Text.EndsWith("}", StringComparison.Ordinal))
                {
                    string instanceName = this._lvData.SelectedItem.Text;
                    int len = instanceName.Length;

                    int braceIndex = instanceName.LastIndexOf('{');
                    string indexText = instanceName.Substring(braceIndex + 1, len - braceIndex - 2);

                    this._instanceName = instanceName.Substring(0, braceIndex);
                    instanceName = null;


                    // Throws on non-digit text; the catch below swallows it after _instanceName
                    // has already been set.
                    this._rapidDataIndex = Convert.ToInt32(indexText, CultureInfo.InvariantCulture.NumberFormat);
                    indexText = null;
                }
                else
                {
                    this._instanceName = this._lvData.SelectedItem.Text;
                }

                // Sub item positions 1 and 2 hold value and module, matching the order in which
                // SearchForAllData adds them.
                SpotData.TagInfo = this._lvData.SelectedItem.SubItems[1].Text;
                this._moduleName = this._lvData.SelectedItem.SubItems[2].Text;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Collect data and populate the ListView
        /// </summary>
        /// <param name="selectedTask">Parameter to hold the information about the current task at the context</param>
        /// <param name="rapidDataType">Parameter to hold the data type name</param>
        private void AddListViewItems(string selectedTask, string rapidDataType)
        {
            try
            {
                // Tags hold the values read from the controller, so they are disposed before Clear
                // drops the rows.
                for (int i = 0; i < this._lvData.Items.Count; i++)
                {
                    if (this._lvData.Items[i] != null)
                    {
                        if (this._lvData.Items[i].Tag is System.IDisposable)
                        {
                            ((System.IDisposable)this._lvData.Items[i].Tag).Dispose();
                        }
                    }
                }

                this._lvData.Items.Clear();
                // Layout is suspended while the search adds rows one at a time.
                this._lvData.SuspendLayout();
                this.SearchForAllData(selectedTask, rapidDataType);
                // Rows are sorted after all symbols are added, so row order does not follow search
                // order.
                this._lvData.Sort();
                this._lvData.ResumeLayout();
                this._lvData.Invalidate();
            }
            catch (Exception)
            {
                // Shown only for failures outside SearchForAllData, which reports its own errors.
                GTPUMessageBox.Show(this,
                    null,
                    this._resourceManager.GetString("SPOT_MSGBOX_TXT_LISTVIEWITEMERROR"),
                    this._resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Search for all the available data
        /// </summary>
        /// <param name="selectedTask">Parameter to hold the information about the current task at the context</param>
        /// <param name="rapidDataType">Parameter to hold the data type name</param>
        private void UpdateListViewItems(string selectedTask, string rapidDataType)
        {
            // Only delegates; the constructor uses it for the first load.
            this.AddListViewItems(selectedTask, rapidDataType);
        }

        /// <summary>
        /// Search for all the available data
        /// </summary>
        /// <param name="selectedTask">Parameter to hold the information about the current task at the context</param>
        /// <param name="rapidDataType">Parameter to hold the data type name</param>
        private void SearchForAllData(string selectedTask, string rapidDataType)
        {
            // Declared outside the try so the finally block can release whatever an aborted
            // iteration left behind.
            DRAVEVIO.Robotics.Controllers.RapidDomain.RapidData rapidData = null;
            DRAVEVIO.Robotics.Controllers.RapidDomain.RapidDataType rdType = null;
            DRAVEVIO.Robotics.Controllers.RapidDomain.UserDefined userDefinedType = new DRAVEVIO.Robotics.Controllers.RapidDomain.UserDefined();
            DRAVEVIO.Robotics.Dcl.Rapid.RapidData r = null;

            try
            {
                // An exception anywhere in the loop ends the whole search, and rows added before
                // it stay in the list.
                RapidSymbol[] allDatas = SymbolSearch.FindDataTypes(selectedTask, rapidDataType, DRAVEVIO.Robotics.Controllers.RapidDomain.SymbolSearchMethod.Block);
                for (int i = 0; i < allDatas.Length; i++)
                {
                    // The scope path is copied out before the symbol is disposed, because the data
                    // is then looked up by path. Element 1 is used as the module and element 2 as
                    // the data name.
                    string[] symbolPath = allDatas[i].Scope;
                    if (allDatas[i] != null)
                    {
                        allDatas[i].Dispose();
                    }

                    allDatas[i] = null;
                    rapidData = SpotSystem.Controller.Rapid.GetRapidData(symbolPath);

                    if (rapidData == null)
                    {
                        // The three scope parts are joined without separators in this message,
                        // which the catch appends to the error text.
                        throw new Exception(string.Format(CultureInfo.InvariantCulture.NumberFormat, "Unable to read RAPID-value at {0}{1}{2}", symbolPath[0], symbolPath[1], symbolPath[2]));
                    }
                    
                    // Only data with an empty routine name get rows. Other data are just disposed
                    // at the end of the iteration.
                    if (string.IsNullOrEmpty(rapidData.RoutineName))
                    {
                        if (rapidData.IsArray)
                        {
                            DRAVEVIO.Robotics.Controllers.RapidDomain.IRapidData value = rapidData.Value;
                            // The parsed pieces are used only to count the elements; each row's
                            // value is read separately below.
                            string[] items = SpotData.MakeItems(value.ToString());
                            for (int index = 0; index < items.GetLength(0); index++)
                            {
                                TpsListViewItem item = new TpsListViewItem();
                                // Numbering is one-based, and the same number is passed to
                                // ReadItem. For a value "[1,2,3]" this gives rows name{1}, name{2}
                                // and name{3}.
                                item.Text = symbolPath[2] + "{" + (index + 1) + "}";
                                value = rapidData.ReadItem(new int[] { index + 1 });
                                item.SubItems.Add(value.ToString());
                                item.SubItems.Add(symbolPath[1]);
                                // The Tag keeps the value so a reload or Dispose can release it.
                                item.Tag = value;
                                this._lvData.Items.Add(item);
                            }
                        }
                        else
                        {
                            DRAVEVIO.Robotics.Controllers.RapidDomain.IRapidData value = rapidData.Value;
                            TpsListViewItem lvi = new TpsListViewItem();
                            lvi.Text = symbolPath[2];
                            lvi.SubItems.Add(value.ToString());
                            lvi.SubItems.Add(symbolPath[1]);
                            lvi.Tag = value;
                            this._lvData.Items.Add(lvi);
                        }

                        // The record description is rebuilt for every listed symbol, so the
                        // properties reflect the last one.
                        rdType = rapidData.DataType;
                        userDefinedType = new DRAVEVIO.Robotics.Controllers.RapidDomain.UserDefined(rdType);
                        this._rapidDataTypeName = rdType.Name;

                        r = new DRAVEVIO.Robotics.Dcl.Rapid.RapidData(this._rapidDataTypeName);
                        DRAVEVIO.Robotics.Dcl.Rapid.RapidDataDefinition[] rapidDatadefinition = r.GetDataTypeDefinition().Components;

                        this._recordDataName = new ArrayList();
                        this._recordDataType = new ArrayList();

                        for (int index = 0; index < rapidDatadefinition.GetLength(0); index++)
                        {
                            this._recordDataName.Add(rapidDatadefinition[index].Name);
                            // Names come from the type definition, while types are the runtime
                            // class names of the UserDefined components at the same index.
                            this._recordDataType.Add(userDefinedType.Components[index].GetType().Name);
                        }

                        // Releasing these here and nulling them keeps the finally block from
                        // touching them again.
                        if (rdType != null)
                        {
                            rdType.Dispose();
                            rdType = null;
                        }

                        if (r != null)
                        {
                            r.Dispose();
                            r = null;
                        }

                        userDefinedType.Dispose();
                    }
                    // Disposed whether or not the symbol was listed.
                    rapidData.Dispose();
                    rapidData = null;
                }
            }
            catch (Exception ex)
            {
                // Shown on the parent, with the exception message appended to the resource text.
                GTPUMessageBox.Show(this.Parent,
                    null,
                    this._resourceManager.GetString("SPOT_MSGBOX_TXT_RAPIDDATAEERROR") + ex.Message,
                    this._resourceManager.GetString("SPOT_MSGBOX_CAPTION_UNEXPECTED"),
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK);
            }
            finally
            {
                // Reached after a throw mid-iteration, releasing the objects that iteration had
                // not yet disposed.
                if (rapidData != null)
                {
                    rapidData.Dispose();
                }

                rapidData = null;

                if (r != null)
                {
                    r.Dispose();
                }

                r = null;

                if (rdType != null)
                {
                    rdType.Dispose();
                }

                rdType = null;

                userDefinedType.Dispose();
            }
        }

        /// <summary>
        /// Method to create an array from the RAPID array
        /// </summary>
        /// <param name="rapidArray">RAPID array</param>
        /// <returns>Converted array</returns>
        internal static string[] MakeItems(string rapidArray)
        {
            // The input must be at least two characters long, or the Substring below throws.
            ArrayList arrItems = new ArrayList();
            // This drops the outer brackets, so "[[1,2],[3,4]]" becomes "[1,2],[3,4]". Commas at
            // bracket depth 0 then split it into "[1,2]" and "[3,4]". An input of "[]" gives a
            // single empty entry. Quoted text is passed over, so "a,b" stays one entry.
            rapidArray = rapidArray.Substring(1, rapidArray.Length - 2);
            // Depth counts open brackets inside the current entry. Quoted tracks whether the scan
            // is inside a string literal.
            int depth = 0;
            int itemStart = 0;
            bool quoted = false;
            for (int i = 0; i < rapidArray.Length; i++)
            {
                // The opening and closing quotes both toggle the flag, so all characters between
                // them, brackets and commas included, are skipped.
                if (rapidArray[i] == '"') quoted = !quoted;
                if (quoted) continue;
                switch (rapidArray[i])
                {
                    // A backslash outside quotes is just passed over; it does not skip the
                    // character after it.
                    case '\\':
                        continue;
                    case ']':
                        depth--;
                        break;
                    case '[':
                        // Moving the start to the bracket drops any spaces between the previous
                        // comma and a nested entry.
                        if (depth == 0) itemStart = i;
                        depth++;
                        break;
                    case ',':
                        // Only commas at depth 0 split entries; a comma inside "[1,2]" stays part
                        // of that entry.
                        if (depth == 0)
                        {
                            string s = rapidArray.Substring(itemStart, i - itemStart);
                            itemStart = i + 1;
                            arrItems.Add(s.Trim());
                            s = null;
                        }
                        break;
                }
            }

            // The text after the last top-level comma, or the whole text when there is no such
            // comma, is the final entry.
            arrItems.Add(rapidArray.Substring(itemStart).Trim());

            return (string[])arrItems.ToArray(typeof(string));
        }

        /// <summary>
        /// Event fired when item activated in list view
        /// </summary>
        /// <param name="sender">Event sender as <see cref="object"/></param>
        /// <param name="e"><see cref="EventArgs"/></param>
        private void _lvData_ItemActivate(object sender, EventArgs e)
        {
           // This handler is registered before the double-click handler, so ItemActivate fires
           // before ListViewItemDoubleClick for the same activation.
           SetActiveListViewItemProperties();

            if (this.ItemActivate != null)
            {
                this.ItemActivate(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event fired when item double clicked in the list view
        /// </summary>
        /// <param name="sender">Event sender as <see cref="object"/></param>
        /// <param name="e"><see cref="EventArgs"/></param>
        private void _lvData_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                // With no selected row, the access to curitem throws, and the swallowed exception
                // leaves the last clicked text and index unchanged.
                TpsListView listView = (TpsListView)sender;
                TpsListViewItem curitem = listView.SelectedItem;

                // Rows are compared by text, so two activations of the same row fire the event
                // however far apart they are.
                if (!string.IsNullOrEmpty(this._lastClickedItem) && curitem.Text == this._lastClickedItem)
                {
                    SetActiveListViewItemProperties();
                    if (this.ListViewItemDoubleClick != null)
                    {
                        this.ListViewItemDoubleClick(this, EventArgs.Empty);
                    }
                }
                // Recorded on every activation, so UpdateView can reselect this position and the
                // next activation can be compared with it.
                this._lastClickedItem = curitem.Text;
                this._lastClickedindex = curitem.Index;
            }
            catch (Exception)
            {

            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check makes a repeated call do nothing, including the call to the
            // base class.
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (this._lvData != null)
                    {
                        // Removal matches on target and method, so these new delegates detach the
                        // handlers added in InitializeComponent.
                        this._lvData.ItemActivate -= new EventHandler(this._lvData_ItemActivate);
                        this._lvData.ItemActivate -= new EventHandler(this._lvData_DoubleClick);

                        // Releases the values held in row tags, as AddListViewItems does before a
                        // reload.
                        for (int i = 0; i < this._lvData.Items.Count; i++)
                        {
                            if (this._lvData.Items[i] != null)
                            {
                                if (this._lvData.Items[i].Tag is System.IDisposable)
                                {
                                    ((System.IDisposable)this._lvData.Items[i].Tag).Dispose();
                                }
                            }
                        }

                        for (int i = 0; i < this._lvData.Columns.Count; i++)
                        {
                            if (this._lvData.Columns[i] != null)
                            {
                                // The column headers are disposed here, so the fields below are
                                // only nulled.
                                this._lvData.Columns[i].Dispose();
                            }
                        }
                        this._lvData.Dispose();
                        this._lvData = null;
                    }
                    this._clmData = null;
                    this._clmCurrent = null;
                    this._clmModule = null;

                    // The stored row may also be one of the list's items; it is disposed here
                    // explicitly.
                    if (this._selectedLVItem != null)
                    {
                        this._selectedLVItem.Dispose();
                        this._selectedLVItem = null;
                    }
                    this._instanceName = null;
                    this._rapidDataTypeName = null;
                    this._moduleName = null;
                    this._lastClickedItem = null;

                    if (this._recordDataName != null)
                    {
                        this._recordDataName.Clear();
                        this._recordDataName = null;
                    }

                    if (this._recordDataType != null)
                    {
                        this._recordDataType.Clear();
                        this._recordDataType = null;
                    }
                    this._resourceManager = null;
                }
                // Runs for both disposing and finalizer calls, but only on the first call.
                base.Dispose(disposing);
            }
        }
    }

#pragma warning restore 1591
}
