// Stand-in for the DarkUI control library: dark forms, buttons, labels and text boxes, a modal
// message box and the tool-window base type.
using System.Drawing;
using System.Windows.Forms;

namespace DarkUI.Forms
{
    /// <summary>
    /// Only Ok and YesNo exist here; the DarkUI library's enum also has OkCancel, YesNoCancel,
    /// AbortRetryIgnore and RetryCancel.
    /// </summary>
    public enum DarkDialogButton
    {
        Ok,
        YesNo,
    }

    public class DarkForm : Form
    {
        public DarkForm()
        {
            BackColor = Color.FromArgb(60, 63, 65);
            ForeColor = Color.FromArgb(220, 220, 220);
        }

        /// <summary>Draws a one-pixel flat border around the form.</summary>
        public bool FlatBorder { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (FlatBorder)
            {
                using (Pen pen = new Pen(Color.FromArgb(81, 81, 81)))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
                }
            }
        }
    }

    /// <summary>A modal message box with the asked buttons; returns the button chosen.</summary>
    public static class DarkMessageBox
    {
        public static DialogResult ShowInformation(string message, string caption, DarkDialogButton buttons = DarkDialogButton.Ok)
        {
            return Show(message, caption, buttons);
        }

        public static DialogResult ShowWarning(string message, string caption, DarkDialogButton buttons = DarkDialogButton.Ok)
        {
            return Show(message, caption, buttons);
        }

        /// <summary>
        /// ShowInformation and ShowWarning give the same box here, with no icon; in DarkUI each
        /// kind shows its own icon.
        /// </summary>
        static DialogResult Show(string message, string caption, DarkDialogButton buttons)
        {
            using (DarkForm form = new DarkForm { Text = caption, FlatBorder = true, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(360, 110), MinimizeBox = false, MaximizeBox = false })
            {
                FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(5) };
                DialogResult[] results = buttons == DarkDialogButton.YesNo ? new[] { DialogResult.No, DialogResult.Yes } : new[] { DialogResult.OK };
                foreach (DialogResult result in results)
                {
                    buttonPanel.Controls.Add(new Controls.DarkButton { Text = result == DialogResult.OK ? "Ok" : result.ToString(), DialogResult = result });
                }
                form.Controls.Add(new Controls.DarkLabel { Text = message, Dock = DockStyle.Fill, Padding = new Padding(10), TextAlign = ContentAlignment.MiddleLeft });
                form.Controls.Add(buttonPanel);
                return form.ShowDialog();
            }
        }
    }
}

namespace DarkUI.Controls
{
    public class DarkButton : Button
    {
        public DarkButton()
        {
            FlatStyle = FlatStyle.Flat;
            BackColor = Color.FromArgb(76, 80, 82);
            ForeColor = Color.FromArgb(220, 220, 220);
        }

        /// <summary>The text is centred on the whole button, whatever its padding.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            using (Pen pen = new Pen(Color.FromArgb(81, 81, 81)))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    public class DarkLabel : Label
    {
        public DarkLabel()
        {
            ForeColor = Color.FromArgb(220, 220, 220);
        }
    }

    public class DarkTextBox : TextBox
    {
        public DarkTextBox()
        {
            BackColor = Color.FromArgb(69, 73, 74);
            ForeColor = Color.FromArgb(220, 220, 220);
        }
    }
}

namespace DarkUI.Docking
{
    /// <summary>
    /// An empty user control here; in DarkUI the tool window is dockable content with its own title
    /// bar.
    /// </summary>
    public class DarkToolWindow : UserControl
    {
    }
}
