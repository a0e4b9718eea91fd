// Stand-in for the teach-pendant SDK: basic controls (labels, fonts, group boxes, buttons, editors) on Windows Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public enum HorAlign
    {
        Left
    }

    public enum VerAlign
    {
        Top
    }

    public enum LineStyle
    {
        Normal
    }

    public static class TpsFont
    {
        public static readonly Font Font8b = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold);
        public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
        public static readonly Font Font11b = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Bold);
        public static readonly Font Font12 = new Font(FontFamily.GenericSansSerif, 12f);
        public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
        public static readonly Font Font14 = new Font(FontFamily.GenericSansSerif, 14f);
        public static readonly Font Font14b = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);
    }

    /// <summary>
    /// Base of the pendant's panels. The handle is created at once, so Invoke and BeginInvoke
    /// work before (or without) the control being placed anywhere.
    /// </summary>
    public class TpsControl : UserControl
    {
        public TpsControl()
        {
            CreateControl();
        }
    }

    public class TpsLabel : Label
    {
        public ContentAlignment TextAlignment
        {
            get { return TextAlign; }
            set { TextAlign = value; }
        }

        public bool WordWrap { get; set; } = true;

        public bool Multiline { get; set; }

        public Color SelectionColor { get; set; }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }
    }

    /// <summary>
    /// Panel with a title line and a frame; child locations are relative to its top-left corner.
    /// </summary>
    public class GroupBox : Panel
    {
        private string _title = string.Empty;

        public GroupBox()
        {
            BackColor = Color.White;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value ?? string.Empty;
                Invalidate();
            }
        }

        public HorAlign HorizontalAlign { get; set; }

        public VerAlign VerticalAlign { get; set; }

        public LineStyle LineStyle { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Brush titleBrush = new SolidBrush(Color.FromArgb(220, 225, 235)))
            {
                e.Graphics.FillRectangle(titleBrush, 0, 0, Width, 20);
            }
            TextRenderer.DrawText(e.Graphics, _title, TpsFont.Font10b, new Rectangle(4, 0, Width - 8, 20),
                Color.Black, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
        }
    }

    public class PictureBox : System.Windows.Forms.PictureBox
    {
    }

    /// <summary>
    /// Picture button: shows UpImage, and DownImage while pressed.
    /// </summary>
    public class Button : System.Windows.Forms.Button
    {
        private Image _upImage;
        private BorderStyle _borderStyle = BorderStyle.FixedSingle;

        public Button()
        {
            FlatStyle = FlatStyle.Flat;
            BackgroundImageLayout = ImageLayout.Stretch;
        }

        public Image UpImage
        {
            get { return _upImage; }
            set
            {
                _upImage = value;
                Image = value;
            }
        }

        public Image DownImage { get; set; }

        public BorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                _borderStyle = value;
                FlatAppearance.BorderSize = value == BorderStyle.None ? 0 : 1;
            }
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (DownImage != null)
            {
                Image = DownImage;
            }
            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            Image = _upImage;
            base.OnMouseUp(mevent);
        }
    }

    public class RadioButton : System.Windows.Forms.RadioButton
    {
        public BorderStyle BorderStyle { get; set; }

        public Color SelectionColor { get; set; }
    }

    public class CheckBox : System.Windows.Forms.CheckBox
    {
        public BorderStyle BorderStyle { get; set; }

        public Color SelectionColor { get; set; }
    }

    public class TextBox : System.Windows.Forms.TextBox
    {
    }

    /// <summary>
    /// Numeric text box: a value typed and confirmed with Enter (or on leaving the box) within
    /// Minimum..Maximum becomes Value; a change of Value raises PropertyChanged.
    /// </summary>
    public class NumEditor : System.Windows.Forms.TextBox
    {
        private decimal _value;

        public NumEditor()
        {
            Text = FormatValue(_value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public decimal Minimum { get; set; }

        public decimal Maximum { get; set; }

        public decimal Value
        {
            get { return _value; }
            set
            {
                Text = FormatValue(value);
                if (value != _value)
                {
                    _value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        public bool CaretVisible { get; set; }

        public Color SelectionColor { get; set; }

        public bool SelectionVisible { get; set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                Commit();
                e.SuppressKeyPress = true;
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            Commit();
            base.OnLeave(e);
        }

        private void Commit()
        {
            decimal typed;
            if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.InvariantCulture, out typed)
                && typed >= Minimum && typed <= Maximum)
            {
                Value = typed;
            }
            else
            {
                Text = FormatValue(_value);
            }
        }

        private static string FormatValue(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
