namespace DRAVEVIO.Robotics.Processes.Spot
{
	using System;
	using System.Globalization;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using DRAVEVIO.Robotics.Tps.Resources;
	using DRAVEVIO.Robotics.Controllers;
	using DRAVEVIO.Robotics.Controllers.EventLogDomain;
	using System.Drawing;

	/// <summary>
	/// Lists process-category weld-timer event log messages, newest first, capped at
	/// _maxNoOfWeldFaults entries, and opens a detail dialog when an entry is activated.
	/// </summary>
	public class SpotViewWeldFault : SpotMasterDialog
	{
		/// <summary>
		/// Defines the size of the Weld Fault VLog view
		/// defines the max no of weld faults
		/// </summary>
		private const int _maxNoOfWeldFaults = 20;

		/// <summary>
		/// Defines the TpsResourceManager.
		/// </summary>
		private TpsResourceManager _tpsRm;

		/// <summary>
		/// Defines the instance of the spot system
		/// </summary>
		private SpotSystem _spotSystem;

		/// <summary>
		/// eventlog listview
		/// </summary>
		private ListView _lvEventLog;
		/// <summary>
		///datetime stamp column header
		/// </summary>
		private ColumnHeader _columnDateTime;
		/// <summary>
		/// title column header
		/// </summary>
		private ColumnHeader _columnTitle;
		/// <summary>
		/// code column header
		/// </summary>
		private ColumnHeader _columnCode;
		/// <summary>
		/// image list for the list view to hold the diferent icons
		/// </summary>
		private System.Windows.Forms.ImageList _imageList;

		/// <summary>
		/// Defines the main menu of the View weld faults dialog.
		/// </summary>
		private MainMenu _mainMenu;

		/// <summary>
		/// label which shows user message about how to open the message
		/// </summary>
		private System.Windows.Forms.Label _lblToOpen;

		/// <summary>
		/// event message to show fault weld messages
		/// </summary>
		private SpotEventMessage _eventMessage;

		/// <summary>
		///reference to the controller
		/// </summary>
		private Controller _controller;

		/// <summary>
		/// flag to check if subscribed to system events
		/// </summary>
		private bool _isSubscribing;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpotViewWeldFault"/> class.
		/// </summary>
		/// <param name="spotSys">The spot sys.</param>
		/// <param name="tpsRM">The tps rm.</param>
		public SpotViewWeldFault(SpotSystem spotSys, TpsResourceManager tpsRM)
		{
			//resource manager
			this._tpsRm = tpsRM;

			//spotsystem
			this._spotSystem = spotSys;

			//init components
			this.InitializeComponent();

			//cont object
			this._controller = new Controller();

			//add events messages to the VLog
			this._controller.EventLog.MessageWritten += anEventLog_MessageWritten;

			//fill the list of the weld faults messages
			this.FillEventListWithCategory(CategoryType.Process);

			//subscribe to simulation mode changed events
			this.Subscribe();
		}

		/// <summary>
		/// Disposes any resources held by this and derived classes
		/// </summary>
		/// <param name="disposing"><c>True</c> if managed resources are disposed, <c>false</c> otherwise</param>
		protected override void Dispose(bool disposing)
		{
			// Guards against a second Dispose call touching controls and the controller that were
			// already released and nulled.
			if (!IsDisposed)
			{
				if (disposing)
				{
					//unsubscribe
					this.Unsubscribe();

					//remove event handler from the controller
					this._controller.EventLog.MessageWritten -= anEventLog_MessageWritten;

					if (this._eventMessage != null)
					{
						this._eventMessage.Dispose();
						this._eventMessage = null;
					}

					if (this._lvEventLog != null)
					{
						// The listed messages are held by their items' Tags until the list goes.
						foreach (ListViewItem item in this._lvEventLog.Items)
							((EventLogMessage)item.Tag).Dispose();
						this._lvEventLog.Dispose();
						this._lvEventLog = null;
					}

					if (this._lblToOpen != null)
					{
						this._lblToOpen.Dispose();
						this._lblToOpen = null;
					}

					if (this._controller != null)
					{
						this._controller.Dispose();
						this._controller = null;
					}

					if (this._tpsRm != null)
						this._tpsRm = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes the components.
		/// </summary>
		private void InitializeComponent()
		{
			// set the dialog size
			this.Size = new Size(640, 390);

			// create list view
			this._lvEventLog = new ListView();

			// create columns
			this._columnDateTime = new ColumnHeader();
			this._columnTitle = new ColumnHeader();
			this._columnCode = new ColumnHeader();

			//the label to show the user how to open a message
			this._lblToOpen = new System.Windows.Forms.Label();
			this._lblToOpen.Font = TpsFont.Font10b;
			this._lblToOpen.Location = new Point(2, 2);
			this._lblToOpen.Size = new Size(640, _maxNoOfWeldFaults);
			this._lblToOpen.Text = _tpsRm.GetString("SPOT_TXT_TAPTO_OPEN_MSG");

			// add columns to list view
			this._lvEventLog.Columns.Add(this._columnCode);
			this._lvEventLog.Columns.Add(this._columnTitle);
			this._lvEventLog.Columns.Add(this._columnDateTime);
			this._lvEventLog.ShowSelection = true;
			this._lvEventLog.ShowNumberOfItems = true;
			this._lvEventLog.Scrollable = true;

			// set list view properties
			this._lvEventLog.ForeColor = Color.Black;
			this._lvEventLog.Location = new Point(2, 23);
			this._lvEventLog.Size = new Size(636, 310);
			this._lvEventLog.View = System.Windows.Forms.View.Details;


			//then apply other values to the image list
			_imageList = new System.Windows.Forms.ImageList();

			this._lvEventLog.View = System.Windows.Forms.View.Details;

			// create small image list
			System.Drawing.Image im;
			im = this._tpsRm.GetImage("tpu-error16.png");
			this._imageList.Images.Add(im);
			im = this._tpsRm.GetImage("tpu-waringSign16.png");
			this._imageList.Images.Add(im);
			im = this._tpsRm.GetImage("tpu-information16.png");
			this._imageList.Images.Add(im);
			this._lvEventLog.SmallImageList = this._imageList;

			// event handlers
			this._lvEventLog.ItemActivate += lvEventLog_ItemActivate;

			// set header text
			this._columnCode.Text = this._tpsRm.GetString("SPOT_COL_TXT_CODE");
			this._columnCode.Width = 100;
			this._columnDateTime.Text = this._tpsRm.GetString("SPOT_COL_TXT_DATETIME");
			this._columnDateTime.Width = 221;
			this._columnTitle.Text = this._tpsRm.GetString("SPOT_COL_TXT_TITLE");
			this._columnTitle.Width = 315;

			//menu bar
			this._mainMenu = new MainMenu();
			//set the menu bar of the dialog
			this.Menu = this._mainMenu;

			//dialog title
			this.Text = _tpsRm.GetString("SPOTSTAT_TXT_PROCESS_EVENTLOG");

			//add controls
			this.MainPanel.Controls.Add(this._lvEventLog);

			//add the list view label
			this.MainPanel.Controls.Add(this._lblToOpen);

			//cancel item string
			this.CancelItemEnabled = true;
			this.CancelItem.Text = this._tpsRm.GetString("SPOT_COMMON_TXT_RETURN");
		}

		/// <summary>
		/// Change status icon to indicate simulation
		/// </summary>
		public void Subscribe()
		{
			// The flag keeps the SimulatedChanged handler from being attached twice when Subscribe
			// is called more than once.
			if (!_isSubscribing)
			{
				_spotSystem.GlobalState.SimulatedChanged += new EventHandler(on_SimulatedChanged);

				// read from cache => no RC delay
				SetIconSimulated(_spotSystem.GlobalState.IsSimulated);

				_isSubscribing = true;
			}
		}

		/// <summary>
		/// Stop listening to simulation mode changes
		/// </summary>
		public void Unsubscribe()
		{
			if (_isSubscribing)
			{
				// Removing a new delegate instance works because delegate equality compares target
				// and method, not the instance.
				_spotSystem.GlobalState.SimulatedChanged -= new EventHandler(on_SimulatedChanged);

				_isSubscribing = false;
			}
		}

		/// <summary>
		/// Fill the list view with all event messages with specified category.
		/// </summary>
		/// <param name="cat">The category of messages to include.</param>
		private void FillEventListWithCategory(CategoryType cat)
		{
			// Declared outside the try so the finally block can dispose the category even when
			// reading its messages throws.
			EventLogCategory eventLogCategory = null;
			try
			{
				this._lvEventLog.Items.Clear();

				// event log category
				eventLogCategory = this._controller.EventLog.GetCategory(cat);

				// A listed message is kept in its item's Tag; AddEventMessageToListView disposes
				// one it does not list.
				foreach (EventLogMessage message in eventLogCategory.Messages)
				{
					AddEventMessageToListView(message, false);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (eventLogCategory != null)
				{
					eventLogCategory.Dispose();
					eventLogCategory = null;
				}
			}
		}

		/// <summary>
		/// Adds the event message to list view. The item's Tag keeps the message until the item
		/// is removed or the dialog is disposed; a message outside the weld range is disposed.
		/// </summary>
		/// <param name="msg">The message.</param>
		/// <param name="refresh">Indicates if refresh is needed.</param>
		private void AddEventMessageToListView(EventLogMessage msg, bool refresh)
		{
			EventLogMessage tagMessage = null;

			try
			{
				//do this only if the event message belongs to weld timer messages
				if ((msg.Number >= 700 && msg.Number <= 749) || (msg.Number >= 600 && msg.Number <= 699))
				{
					if (refresh)
					{
						// temporarily suspend drawing
						this._lvEventLog.SuspendLayout();
					}

					//create a list view item
					ListViewItem item = new ListViewItem(msg.Number.ToString());
					item.Tag = msg;

					// get image index
					item.ImageIndex = GetEventTypeIndex(msg);

					// add text
					item.SubItems.Add(msg.Title);
					// The invariant culture keeps the timestamp text the same whatever the pendant
					// language is.
					string timeStamp =
						msg.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
					item.SubItems.Add(timeStamp);

					// check the number of items added
					int noOfItemsAdded = this._lvEventLog.Items.Count;

					// check if we exceeded the max. number of stored items;
					// if so, remove LastItem
					if (noOfItemsAdded >= _maxNoOfWeldFaults)
					{
						((EventLogMessage)this._lvEventLog.Items[noOfItemsAdded - 1].Tag).Dispose();
						this._lvEventLog.Items[noOfItemsAdded - 1].Dispose();
						this._lvEventLog.Items.RemoveAt(noOfItemsAdded - 1);
						--noOfItemsAdded;
					}

					// An empty list takes the item directly, because the ordering loop below has
					// nothing to compare against.
					if (noOfItemsAdded == 0)
					{
						// listview is empty
						this._lvEventLog.Items.Add(item);
					}
					else
					{
						// The item goes before the first listed message it is newer than, so the
						// list stays newest first: with 50, 40, 30 listed, 45 goes before 40.
						for (int i = 0; i < noOfItemsAdded; i++)
						{
							tagMessage = (EventLogMessage)this._lvEventLog.Items[i].Tag;
							int tagSeq = tagMessage.SequenceNumber;

							// Incoming event is newer than tag event, insert before it
							if (msg.SequenceNumber > tagSeq)
							{
								this._lvEventLog.Items.Insert(i, item);
								break;
							}

							// else try next position
							if (i == noOfItemsAdded - 1)
							{
								// The incoming event is the oldest so far,
								// insert at end of list
								this._lvEventLog.Items.Add(item);
								break;
							}
						}
					}


					if (refresh)
					{
						// resume drawing
						this._lvEventLog.ResumeLayout();

						//refresh the list view
						this._lvEventLog.Refresh();
					}
				}
				else
				{
					msg.Dispose();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Gets the type of the event.
		/// </summary>
		/// <param name="eventMessage">The event message.</param>
		/// <returns>The image index.</returns>
		private int GetEventTypeIndex(EventLogMessage eventMessage)
		{
			try
			{
				switch (eventMessage.Type)
				{
					case EventLogEntryType.Error:
						return 0;
					case EventLogEntryType.Warning:
						return 1;
					case EventLogEntryType.Information:
						return 2;
				}
			}
			catch (Exception)
			{
			}
			// Index 3 has no image in the three-image list, so unknown types or a failed Type read
			// show no icon.
			return 3;
		}

		/// <summary>
		/// Handles the message written event of the controller event log.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="DRAVEVIO.Robotics.Controllers.EventLogDomain.MessageWrittenEventArgs"/> instance containing the event data.</param>
		private void anEventLog_MessageWritten(object sender, MessageWrittenEventArgs e)
		{
			// Event log notifications can arrive off the UI thread, so the list is updated only
			// through Invoke on the dialog's thread.
			this.Invoke(new EventHandler(FilterOutSpotWeldTimerEvents), new object[] { sender, e });
		}

		/// <summary>
		/// Filters out spot weld timer events out of all events
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="DRAVEVIO.Robotics.Controllers.EventLogDomain.MessageWrittenEventArgs"/> instance containing the event data.</param>
		private void FilterOutSpotWeldTimerEvents(object sender, EventArgs e)
		{
			EventLogMessage message = null;
			try
			{
				MessageWrittenEventArgs eventArg = (MessageWrittenEventArgs)e;
				message = eventArg.Message;

				CategoryType category = message.CategoryType;

				//process only the process category
				if (category == CategoryType.Process)
				{
					AddEventMessageToListView(message, true);
					// The list now owns the message.
					message = null;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// The message from the event args is disposed here unless it was handed to the
				// list.
				if (message != null)
				{
					message.Dispose();
					message = null;
				}
			}
		}

		/// <summary>
		/// Handles the selection of the event message in the list
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void lvEventLog_ItemActivate(object sender, EventArgs e)
		{
			EventLogMessage message = null;
			try
			{
				//get the message of the selected item
				message = (EventLogMessage)this._lvEventLog.SelectedItem.Tag;

				// Only one detail dialog is kept; the previous one is disposed before a new one is
				// created.
				if (this._eventMessage != null)
				{
					this._eventMessage.Dispose();
					this._eventMessage = null;
				}

				//show the weld fault message
				this._eventMessage = new SpotEventMessage(this._tpsRm);
				this._eventMessage.ShowEvent(message);
				this._eventMessage.ShowMe(this);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Called when [simulated changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void on_SimulatedChanged(object sender, EventArgs e)
		{
			// SimulatedChanged may be raised off the UI thread, so the icon update is marshalled
			// onto the UI thread.
			Invoke(new EventHandler(_invoke_SimulatedChanged), new object[] { sender, e });
		}

		/// <summary>
		/// Invokes the _invoke_ simulated changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _invoke_SimulatedChanged(object sender, EventArgs e)
		{
			SetIconSimulated(_spotSystem.GlobalState.IsSimulated);
		}
	}
}
