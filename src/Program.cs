/*
 * Shows the selected spot task's name and program name as labelled values in a group box. The
 * constructor builds the labels and fills them at once; UpdateTexts can be called again to refresh
 * the values.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using GroupBox = DRAVEVIO.Robotics.Tps.Windows.Forms.GroupBox;

namespace DRAVEVIO.Robotics.Processes.Spot
{
    internal class Program : TpsControl
    {
        TpsResourceManager _resourceManager;
        
        GroupBox _groupBox;
        TpsLabel _lblTaskValue;
        TpsLabel _lblTask;
        TpsLabel _lblProgram;
        TpsLabel _lblProgramValue;

        public Program(TpsResourceManager manager)
        {
            _resourceManager = manager;
            InitializeComponent();
            UpdateTexts();
        }

        private void InitializeComponent()
        {
            _groupBox = new GroupBox();
            _groupBox.Title = _resourceManager.GetString("SPOTSTAT_TXT_ROUTINE");
            _groupBox.Size = new Size(340, 90);
    
            _lblTask = new TpsLabel();
            _lblTaskValue = new TpsLabel();
            _lblProgram = new TpsLabel();
            _lblProgramValue = new TpsLabel();

            _groupBox.Controls.Add(_lblTask);
            _groupBox.Controls.Add(_lblTaskValue);
            _groupBox.Controls.Add(_lblProgram);
            _groupBox.Controls.Add(_lblProgramValue);

            _lblTask.Text = _resourceManager.GetString("SPOTSTAT_TXT_TASK");
            _lblTask.Font = TpsFont.Font10b;
            _lblTask.Size = new Size(100, 20);
            _lblTask.Location = new Point(20, 20);

            _lblTaskValue.Font = TpsFont.Font10b;
            _lblTaskValue.Size = new Size(200, 20);
            _lblTaskValue.Location = new Point(125, 20);

            _lblProgram.Text = _resourceManager.GetString("SPOTSTAT_TXT_PROGRAM");
            _lblProgram.Font = TpsFont.Font10b;
            _lblProgram.Size = new Size(100, 20);
            _lblProgram.Location = new Point(20, 55);
            
            _lblProgramValue.Font = TpsFont.Font10b;
            _lblProgramValue.Size = new Size(200, 20);
            _lblProgramValue.Location = new Point(125, 55);
            _lblProgramValue.ForeColor = Color.Black;

            this.Size = new Size(340, 90);
            
            this.Controls.Add(_groupBox);
        }

        /// <summary>
        /// Reads both names from SpotViewStatus.SelectedSpotTask each time it runs and writes them
        /// through SpotViewStatus.AddLabelText.
        /// </summary>
        internal void UpdateTexts()
        {
            SpotViewStatus.AddLabelText(_lblTaskValue, SpotViewStatus.SelectedSpotTask.TaskName);
            SpotViewStatus.AddLabelText(_lblProgramValue, SpotViewStatus.SelectedSpotTask.ProgramName);
        }

        /// <summary>
        /// Disposes the group box's children and the box, then drops the label and resource manager
        /// references; the IsDisposed guard makes a second call do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_groupBox != null)
                    {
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

                    _lblTaskValue = null;
                    _lblTask = null;
                    _lblProgram = null;
                    _lblProgramValue = null;

                    _resourceManager = null;
                }
                base.Dispose(disposing);
            }
        }
    }
}
