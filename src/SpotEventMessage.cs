/*
 * Presents one controller event log message in a dialog: a type icon, the number, the title, the
 * timestamp and a scrolling text box for the body. ShowEvent fills these fields from an
 * EventLogMessage. It turns the XML body into plain text through DisplayBody, which keeps only the
 * Description, Consequences, Causes and Actions sections as heading and text pairs. The
 * placeholder texts set in InitializeComponent stay visible until ShowEvent runs.
 */
namespace DRAVEVIO.Robotics.Processes.Spot
{
	using System;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using DRAVEVIO.Robotics.Tps.Resources;
	using DRAVEVIO.Robotics.Controllers.EventLogDomain;
	using System.Globalization;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Text;
    using System.Xml;

	public class SpotEventMessage : GTPUMasterDialog, IDisposable
	{
		#region Variables

        private System.Windows.Forms.Label _lblMessageNumber;
		private System.Windows.Forms.Label _lblMessageTitle;
		private System.Windows.Forms.Label _lblMessageDate;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _messageText;
		private System.Windows.Forms.PictureBox _picBoxMessageType;
		
		private TpsResourceManager _tpsRM;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu _mainMenu;
		#endregion


		public SpotEventMessage ( TpsResourceManager tpsRM )
		{
			#region Code

			_tpsRM = tpsRM;
			InitializeComponent();

			#endregion
		}


		#region Clean up any resources being used.

		/// <summary>
		/// Child controls are disposed and released only on an explicit dispose of a dialog that is
		/// not yet disposed; the base dialog is disposed in every case.
		/// </summary>
		protected override void Dispose( Boolean disposing )
		{
			#region Code

			if ( !IsDisposed )
			{
				if ( disposing )
				{
	                if( _lblMessageNumber != null )
	                {
	                    _lblMessageNumber.Dispose();
	                    _lblMessageNumber = null;
	                }
	                if( _lblMessageTitle != null )
					{
						_lblMessageTitle.Dispose();
						_lblMessageTitle = null;
					}
					if( _lblMessageDate != null )
					{
						_lblMessageDate.Dispose();
						_lblMessageDate = null;
					}
					if( _messageText != null )
					{
	                    _messageText.Dispose();
						_messageText = null;
					}
					if( _picBoxMessageType != null )
					{
						_picBoxMessageType.Dispose();
						_picBoxMessageType = null;
					}
					// The resource manager comes from the caller, so it is only dropped here and
					// not disposed.
					if( _tpsRM != null )
					{
						_tpsRM = null;
					}
				}
			}
			base.Dispose( disposing );

			#endregion
		}

		# endregion


		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			#region Code

			this.Size = new System.Drawing.Size(640, 390);

			_lblMessageNumber = new System.Windows.Forms.Label();
			_lblMessageTitle = new System.Windows.Forms.Label();
            _lblMessageDate = new System.Windows.Forms.Label();

			_messageText = new DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();
			_picBoxMessageType =  new System.Windows.Forms.PictureBox();
			_mainMenu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();

			this._lblMessageNumber.Location = new System.Drawing.Point(16, 8);
            this._lblMessageNumber.Size = new System.Drawing.Size(304, 25);
            this._lblMessageNumber.Text = "Event message - xxyyyy";
            this._lblMessageNumber.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font14;

			this._lblMessageTitle.Location = new System.Drawing.Point(55, 45);
			this._lblMessageTitle.Size = new System.Drawing.Size(510, 25);
			this._lblMessageTitle.Text = "This is the area where the message title is presented.";
			this._lblMessageTitle.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font14;

            this._lblMessageDate.Location = new System.Drawing.Point(320, 8);
            this._lblMessageDate.Size = new System.Drawing.Size(304, 25);
            this._lblMessageDate.Text = "This is the area where the message " + 
				"date and time is presented.";
            this._lblMessageDate.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this._lblMessageDate.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font14;

			this._messageText.Location = new System.Drawing.Point(16, 80);
			this._messageText.Multiline = true;
			this._messageText.Enabled = true;
			this._messageText.WordWrap = true;
			this._messageText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this._messageText.Size = new System.Drawing.Size(610, 235);
			this._messageText.Text = "This is the area where the message text will be presented.";
			this._messageText.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12;
			this._messageText.BackColor = Color.White;
           
			this._picBoxMessageType.Location = new Point(16, 35);
			this._picBoxMessageType.Size = new Size(32, 32);
		
			this.Menu = _mainMenu;

			this.Text = _tpsRM.GetString("SPOTSTAT_TXT_PROCESS_EVENTLOG");
			this.BackColor = Color.White;

			MainPanel.Controls.Add(_picBoxMessageType);
			MainPanel.Controls.Add(_messageText);
			MainPanel.Controls.Add(_lblMessageTitle);
			MainPanel.Controls.Add(_lblMessageDate);
			MainPanel.Controls.Add(_lblMessageNumber);

			this.CancelItemEnabled = true;
			CancelItem.Text = _tpsRM.GetString("Close");

			#endregion
		}

		#endregion


        #region DisplayBody
        //takes the xml body and creates a string
        private string DisplayBody(string xmlBody)
        {
            XmlParserContext ctx = new XmlParserContext(null, null, null, XmlSpace.None);
            XmlTextReader tr = new XmlTextReader(xmlBody, XmlNodeType.Document, ctx);
            if (tr != null)
            {
                // Whitespace-only nodes are skipped, and with no resolver no external DTD or
                // entity is fetched.
                tr.WhitespaceHandling = WhitespaceHandling.None;
                tr.XmlResolver = null;
            }
            StringBuilder sb = new StringBuilder();
            // ReadString on an element whose content starts with a child (the root of the normal
            // <Message><Description>..</Description>..</Message> shape) stops on that child's
            // start tag: the loop then takes it as it is instead of reading past it.
            while ((tr.NodeType == XmlNodeType.Element && !tr.IsEmptyElement) || tr.Read())
            {
                // Text, end tags and other node kinds are passed over; only element start tags are
                // read.
                if (tr.NodeType == XmlNodeType.Element)
                {
                    // ReadString gives the element's text up to its end tag or first child;
                    // elements with empty text are dropped.
                    string s = tr.ReadString();
                    if (!string.IsNullOrEmpty(s))
                    {
                        // After ReadString the reader sits on the element's end tag, which has the
                        // same Name, so the switch sees the section name. For example,
                        // <Message><Description>Motor hot</Description><Causes>Fan
                        // stopped</Causes></Message> gives the heading Description, then Motor
                        // hot, then Causes, then Fan stopped, each on its own line.
                        switch (tr.Name)
                        {
                            case "Description":
                                sb.Append(string.Format("{0}\r\n{1}\r\n", tr.Name, s));
                                sb.Append(string.Format("{0}\r\n", string.Empty));
                                break;
                            case "Consequences":
                                sb.Append(string.Format("{0}\r\n{1}\r\n", tr.Name, s));
                                sb.Append(string.Format("{0}\r\n", string.Empty));
                                break;
                            case "Causes":
                                sb.Append(string.Format("{0}\r\n{1}\r\n", tr.Name, s));
                                sb.Append(string.Format("{0}\r\n", string.Empty));
                                break;
                            case "Actions":
                                sb.Append(string.Format("{0}\r\n{1}\r\n", tr.Name, s));
                                sb.Append(string.Format("{0}\r\n", string.Empty));
                                break;
                        }
                    }
                }
            }
            // A body with none of the four sections, or with only empty ones, returns an empty
            // string.
            return sb.ToString();
        }
        #endregion

        #region ShowEvent
        //shows the event
        public void ShowEvent(EventLogMessage eventMessage)
        {
            try
            {
                // Any type other than error, information or warning leaves the picture box with
                // the image it already had.
                switch (eventMessage.Type)
                {
                    case EventLogEntryType.Error:
                        _picBoxMessageType.Image = _tpsRM.GetImage("spotErrorSign32.png");
                        break;
                    case EventLogEntryType.Information:
                        _picBoxMessageType.Image = _tpsRM.GetImage("spotInfoSign32.png");
                        break;
                    case EventLogEntryType.Warning:
                        _picBoxMessageType.Image = _tpsRM.GetImage("spotWarningSign32.png");
                        break;
                }
                // Set first so that a message with no body does not keep the previous message's
                // text.
                _messageText.Text = " ";
                _lblMessageNumber.Text = _tpsRM.GetString("Event Message") + " " + eventMessage.Number;
                _lblMessageTitle.Text = eventMessage.Title;
                // The timestamp uses a fixed year-month-day layout with a 24-hour clock and the
                // invariant culture, so it reads the same under any language setting.
                _lblMessageDate.Text = eventMessage.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss",
                    DateTimeFormatInfo.InvariantInfo);
                // A malformed body throws out of DisplayBody; the catch below then leaves the
                // header fields updated and the text box blank.
                if (eventMessage.Body != null)
                {
                    _messageText.Text = DisplayBody(eventMessage.Body);
                }
                Invalidate();
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }

}
