// Stand-in for the teach-pendant SDK: the pendant's message box, answering through a callback.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(string buttonText, object state)
        {
            ButtonText = buttonText;
            State = state;
        }

        public string ButtonText { get; }

        public object State { get; }
    }

    /// <summary>
    /// A small borderless window over the owner's form with caption, icon, text and one button
    /// per answer. Pressing a button closes the box and calls the callback with the button's
    /// text and the state given to Show.
    /// </summary>
    public class GTPUMessageBox : Form
    {
        private readonly MessageBoxEventHandler _callback;
        private readonly object _state;

        private GTPUMessageBox(MessageBoxEventHandler callback, string text, string caption, Image icon,
            string[] buttons, object state)
        {
            _callback = callback;
            _state = state;

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            BackColor = Color.White;
            Size = new Size(440, 240);
            Text = caption ?? string.Empty;

            Label captionLabel = new Label();
            captionLabel.Name = "Caption";
            captionLabel.Text = Text;
            captionLabel.Font = TpsFont.Font11b;
            captionLabel.BackColor = Color.FromArgb(210, 215, 225);
            captionLabel.TextAlign = ContentAlignment.MiddleLeft;
            captionLabel.SetBounds(1, 1, Width - 2, 28);
            Controls.Add(captionLabel);

            int textLeft = 12;
            if (icon != null)
            {
                System.Windows.Forms.PictureBox iconBox = new System.Windows.Forms.PictureBox();
                iconBox.Image = icon;
                iconBox.SizeMode = PictureBoxSizeMode.Zoom;
                iconBox.SetBounds(12, 40, 32, 32);
                Controls.Add(iconBox);
                textLeft = 56;
            }

            System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox();
            textBox.Name = "MessageText";
            textBox.Multiline = true;
            textBox.ReadOnly = true;
            textBox.WordWrap = true;
            textBox.ScrollBars = ScrollBars.Vertical;
            textBox.BorderStyle = BorderStyle.None;
            textBox.BackColor = Color.White;
            textBox.TabStop = false;
            textBox.Font = TpsFont.Font10b;
            textBox.Text = (text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n");
            textBox.SetBounds(textLeft, 40, Width - textLeft - 12, 136);
            Controls.Add(textBox);

            int width = (Width - 2) / buttons.Length;
            for (int i = 0; i < buttons.Length; i++)
            {
                System.Windows.Forms.Button button = new System.Windows.Forms.Button();
                button.Text = buttons[i];
                button.Font = TpsFont.Font10b;
                button.BackColor = Color.FromArgb(235, 238, 243);
                button.SetBounds(1 + i * width + 2, Height - 50, width - 4, 46);
                button.Click += OnButtonClick;
                Controls.Add(button);
                if (i == 0)
                {
                    ActiveControl = button;
                }
            }
        }

        public static void Show(Control owner, MessageBoxEventHandler callback, string text)
        {
            Show(owner, callback, text, string.Empty, MessageBoxIcon.None, MessageBoxButtons.OK);
        }

        public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption,
            MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            Show(owner, callback, text, caption, icon, buttons, null);
        }

        public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption,
            MessageBoxIcon icon, MessageBoxButtons buttons, object state)
        {
            Control box;
            Show(owner, callback, text, caption, IconImage(icon), ButtonTexts(buttons), out box, false, state);
        }

        public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption,
            Image icon, MessageBoxButtons buttons, object state)
        {
            Control box;
            Show(owner, callback, text, caption, icon, ButtonTexts(buttons), out box, false, state);
        }

        /// <summary>
        /// Shows the box (on the owner's thread) and gives it back in box. The flag is not used.
        /// </summary>
        public static void Show(Control owner, MessageBoxEventHandler callback, string text, string caption,
            Image icon, string[] buttons, out Control box, bool flag, object state)
        {
            if (owner != null && owner.InvokeRequired)
            {
                box = (Control)owner.Invoke(new Func<Control>(() =>
                    Open(owner, callback, text, caption, icon, buttons, state)));
            }
            else
            {
                box = Open(owner, callback, text, caption, icon, buttons, state);
            }
        }

        private static Control Open(Control owner, MessageBoxEventHandler callback, string text, string caption,
            Image icon, string[] buttons, object state)
        {
            GTPUMessageBox box = new GTPUMessageBox(callback, text, caption, icon, buttons, state);
            Form ownerForm = owner != null ? owner.FindForm() : FirstOpenForm();
            Rectangle area = ownerForm != null && ownerForm.Visible
                ? ownerForm.RectangleToScreen(ownerForm.ClientRectangle)
                : Screen.PrimaryScreen.WorkingArea;
            if (ownerForm != null && ownerForm.Visible)
            {
                box.Owner = ownerForm;
            }
            box.Location = new Point(area.Left + (area.Width - box.Width) / 2, area.Top + (area.Height - box.Height) / 2);
            box.Show();
            box.BringToFront();
            return box;
        }

        private static Form FirstOpenForm()
        {
            foreach (Form open in Application.OpenForms)
            {
                if (!(open is GTPUMessageBox) && open.Visible)
                {
                    return open;
                }
            }
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(Pens.DimGray, 0, 0, Width - 1, Height - 1);
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            string buttonText = ((Control)sender).Text;
            Hide();
            _callback?.Invoke(this, new MessageBoxEventArgs(buttonText, _state));
            if (!IsDisposed)
            {
                Close();
            }
        }

        private static Image IconImage(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Hand:
                    return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Exclamation:
                    return SystemIcons.Warning.ToBitmap();
                case MessageBoxIcon.Asterisk:
                    return SystemIcons.Information.ToBitmap();
                case MessageBoxIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                default:
                    return null;
            }
        }

        private static string[] ButtonTexts(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { "OK", "Cancel" };
                case MessageBoxButtons.YesNo:
                    return new[] { "Yes", "No" };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { "Yes", "No", "Cancel" };
                default:
                    return new[] { "OK" };
            }
        }
    }
}
