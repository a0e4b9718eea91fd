// Stand-in for the teach-pendant SDK: picture button, group box, number pad and alpha pad.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public class TpsCtrlPicButtonEx : DRAVEVIO.Robotics.Tps.Windows.Forms.Button
    {
    }

    public class TpsCtrlGroupBox : System.Windows.Forms.GroupBox
    {
    }

    /// <summary>
    /// Number pad editing the Target text box: digit, point, sign and back keys edit the text
    /// (replacing a selection); OK accepts a number (within Min..Max when DisplayLimits is set),
    /// Cancel gives up. Both hide the pad and raise Closed, DialogResult telling which.
    /// </summary>
    public class TpsCtrlNumPadWrapper : TpsControl
    {
        private const string BackKey = "\u2190";
        private const string SignKey = "+/-";
        private const string PointKey = ".";

        private readonly Label _limits;
        private readonly System.Windows.Forms.Button _signButton;
        private readonly System.Windows.Forms.Button _pointButton;
        private bool _displayLimits;
        private double _min = double.MinValue;
        private double _max = double.MaxValue;

        public TpsCtrlNumPadWrapper()
        {
            BackColor = Color.FromArgb(200, 205, 215);
            BorderStyle = BorderStyle.FixedSingle;
            Bounds = new Rectangle(432, 100, 206, 246);

            _limits = new Label();
            _limits.SetBounds(4, 2, 196, 22);
            _limits.TextAlign = ContentAlignment.MiddleLeft;
            _limits.Visible = false;
            Controls.Add(_limits);

            string[] keys = { "7", "8", "9", BackKey, "4", "5", "6", SignKey, "1", "2", "3", PointKey, "0" };
            for (int i = 0; i < keys.Length; i++)
            {
                System.Windows.Forms.Button key = AddButton(keys[i], 4 + (i % 4) * 50, 26 + (i / 4) * 42, i == 12 ? 98 : 48);
                key.Click += OnKeyClick;
                if (keys[i] == SignKey)
                {
                    _signButton = key;
                }
                else if (keys[i] == PointKey)
                {
                    _pointButton = key;
                }
            }
            AddButton("OK", 4, 196, 98).Click += OnOkClick;
            AddButton("Cancel", 104, 196, 98).Click += OnCancelClick;
        }

        public event EventHandler Closed;

        public System.Windows.Forms.TextBox Target { get; set; }

        public DialogResult DialogResult { get; private set; }

        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                ShowLimits();
            }
        }

        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                ShowLimits();
            }
        }

        public bool DisplayLimits
        {
            get { return _displayLimits; }
            set
            {
                _displayLimits = value;
                ShowLimits();
            }
        }

        public Font LimitFont
        {
            get { return _limits.Font; }
            set { _limits.Font = value; }
        }

        public bool EnableSign
        {
            get { return _signButton.Enabled; }
            set { _signButton.Enabled = value; }
        }

        public bool EnablePoint
        {
            get { return _pointButton.Enabled; }
            set { _pointButton.Enabled = value; }
        }

        private System.Windows.Forms.Button AddButton(string text, int x, int y, int width)
        {
            System.Windows.Forms.Button button = new System.Windows.Forms.Button();
            button.Text = text;
            button.Font = TpsFont.Font12b;
            button.BackColor = Color.White;
            button.SetBounds(x, y, width, 38);
            Controls.Add(button);
            return button;
        }

        private void ShowLimits()
        {
            _limits.Visible = _displayLimits;
            _limits.ForeColor = Color.Black;
            _limits.Text = string.Format(CultureInfo.InvariantCulture, "Min: {0}   Max: {1}", _min, _max);
        }

        private void OnKeyClick(object sender, EventArgs e)
        {
            if (Target == null)
            {
                return;
            }
            string key = ((Control)sender).Text;
            if (key == SignKey)
            {
                Target.Text = Target.Text.StartsWith("-", StringComparison.Ordinal)
                    ? Target.Text.Substring(1) : "-" + Target.Text;
                Target.SelectionStart = Target.Text.Length;
            }
            else if (key == BackKey)
            {
                if (Target.SelectionLength == 0 && Target.SelectionStart > 0)
                {
                    Target.SelectionStart--;
                    Target.SelectionLength = 1;
                }
                Target.SelectedText = string.Empty;
            }
            else
            {
                Target.SelectedText = key;
            }
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            double value;
            if (Target == null
                || !double.TryParse(Target.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || (_displayLimits && (value < _min || value > _max)))
            {
                _limits.Visible = _displayLimits;
                _limits.ForeColor = Color.Red;
                return;
            }
            Close(DialogResult.OK);
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        private void Close(DialogResult result)
        {
            DialogResult = result;
            Visible = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// Text entry laid over its owner: SelectedText is the edited text; OK or Cancel take the pad
    /// away and raise Closed, DialogResult telling which.
    /// </summary>
    public class AlphaPad : TpsControl
    {
        private readonly System.Windows.Forms.TextBox _text;

        public AlphaPad()
        {
            BackColor = Color.White;
            Size = new Size(640, 390);

            System.Windows.Forms.TextBox text = new System.Windows.Forms.TextBox();
            text.Font = TpsFont.Font12;
            text.SetBounds(20, 40, 600, 30);
            Controls.Add(text);
            _text = text;

            System.Windows.Forms.Button ok = new System.Windows.Forms.Button();
            ok.Text = "OK";
            ok.Font = TpsFont.Font10b;
            ok.SetBounds(384, 348, 126, 40);
            ok.Click += (sender, e) => Close(DialogResult.OK);
            Controls.Add(ok);

            System.Windows.Forms.Button cancel = new System.Windows.Forms.Button();
            cancel.Text = "Cancel";
            cancel.Font = TpsFont.Font10b;
            cancel.SetBounds(512, 348, 126, 40);
            cancel.Click += (sender, e) => Close(DialogResult.Cancel);
            Controls.Add(cancel);
        }

        public event EventHandler Closed;

        public DialogResult DialogResult { get; private set; }

        public string SelectedText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        public void ShowMe(Control owner)
        {
            Location = Point.Empty;
            owner.Controls.Add(this);
            Visible = true;
            BringToFront();
            _text.Focus();
        }

        private void Close(DialogResult result)
        {
            DialogResult = result;
            Visible = false;
            if (Parent != null)
            {
                Parent.Controls.Remove(this);
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
