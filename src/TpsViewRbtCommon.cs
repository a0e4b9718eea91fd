/*
 * Supplies event data for welding-state changes and a master dialog that adds a time label, a
 * simulation label and a simulation icon along its top edge. The constructor builds these controls
 * once, placed relative to the dialog's width at that moment, and brings them to the front. After
 * that, SetIconSimulated and SetLabelTime only change text, colour and visibility.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    /// <summary>
    /// Carries one WeldingState, fixed at construction and read through Value.
    /// </summary>
    public class WeldingStateEventArgs : EventArgs
    {
        private WeldingState _state;

        public WeldingStateEventArgs(WeldingState state)
        {
            _state = state;
        }
        public WeldingState Value { get { return _state; } }
    }

    public class SpotMasterDialog : GTPUMasterDialog
    {
        private TpsLabel _labelTime;
        private TpsLabel _labelSimulated;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox _iconSimulated;

        // RESOURCE
        private TpsResourceManager _resourceManagerBase = new TpsResourceManager("DRAVEVIO.Robotics.Processes.Spot.strings",
                                                                                TafAssembly.Load("SpotTexts.dll"));

        /// <summary>
        /// The resource manager field, loaded from SpotTexts.dll, is initialised before this body
        /// runs; the catch rethrows unchanged, so a failure while building the controls still
        /// reaches the creator.
        /// </summary>
        public SpotMasterDialog()
        {
            try
            {
                MyInitializeComponent();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method is called to add new components to the master dialog
        /// </summary>
        private void MyInitializeComponent()
        {
            _labelTime = new TpsLabel();
            _labelTime.Font = TpsFont.Font10b;
            _labelTime.Location = new Point(Width - 350, 2);
            _labelTime.Size = new Size(140, 20);

            _labelSimulated = new TpsLabel();
            _labelSimulated.Font = TpsFont.Font10b;
            _labelSimulated.Location = new Point(Width - 210, 2);
            _labelSimulated.Size = new Size(180, 20);

            _iconSimulated = new DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox();
            _iconSimulated.Location = new Point(Width - 24, 4);
            _iconSimulated.Size = _resourceManagerBase.GetImage("spotRobotInactive.gif").Size;
            _iconSimulated.Image = _resourceManagerBase.GetImage("spotRobotInactive.gif");

            // Add label to form
            Controls.Add(_labelTime);
            Controls.Add(_labelSimulated);
            Controls.Add(_iconSimulated);

            Controls[Controls.IndexOf(_iconSimulated)].BringToFront();
            Controls[Controls.IndexOf(_labelSimulated)].BringToFront();
            Controls[Controls.IndexOf(_labelTime)].BringToFront();

            SetLabelTime("2011-09-23 17:05");
        }

        public void SetIconSimulated(bool isSimulated)
        {
            // Text, colour and alignment are set only for true; false just hides the label and
            // icon, leaving the old text for the next true call to overwrite.
            if (isSimulated)
            {
                _labelSimulated.Text = _resourceManagerBase.GetString("SPOTSTAT_TXT_ACT");
                _labelSimulated.ForeColor = Color.Red;
                _labelSimulated.TextAlignment = ContentAlignment.TopRight;
            }

            _iconSimulated.Visible = isSimulated;
            _labelSimulated.Visible = isSimulated;
        }

        /// <summary>
        /// Always shows the label in black, left-aligned, whatever text is passed.
        /// </summary>
        public void SetLabelTime(string Time)
        {
            _labelTime.Text = Time;
            _labelTime.ForeColor = Color.Black;
            _labelTime.TextAlignment = ContentAlignment.TopLeft;
            _labelTime.Visible = true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Skips teardown on a second call; when disposing, the resource manager reference
                // is only dropped, not disposed.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_resourceManagerBase != null)
                            _resourceManagerBase = null;
                    }

                    base.Dispose(disposing);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
