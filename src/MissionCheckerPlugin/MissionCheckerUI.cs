/*
 * Shows a borderless modal dialog listing one label per message line, with Accept and Abort
 * buttons. The constructor blocks in ShowDialog, so Result is final once construction returns.
 */
using DarkUI.Forms;
using Localization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DarkUI.Controls;

namespace MissionCheckerPlugin
{
    public class MissionCheckerUI : DarkForm
    {
        /// <summary>
        /// Stays Abort unless a button closes the form: Accept sets Yes and Abort sets No.
        /// </summary>
        public DialogResult Result = DialogResult.Abort;
        private string formattedMessage = "";
        private Panel PanelBottom;
        private Panel PanelTop;
        private Panel PanelMiddle;
        private DarkButton BTN_Abort;
        private DarkButton BTN_Confirm;
        private DarkLabel LabelTitle;

        public MissionCheckerUI(string formattedMessage, LanguageProvider L)
        {
            InitializeComponent();
            BTN_Confirm.Text = L.GetResourceValue("Accept");
            BTN_Abort.Text = L.GetResourceValue("Abort");
            this.formattedMessage = formattedMessage;
            BTN_Abort.Click += (sender, e) => {
                Result = DialogResult.No;
                Close();
            };
            BTN_Confirm.Click += (sender, e) => {
                Result = DialogResult.Yes;
                Close();
            };
            LabelTitle.Text = L.GetResourceValue("Mission checker notification.");
            BuildUIForm();
            ShowDialog();
        }

        private void BuildUIForm()
        {
            // Splitting on both CR and LF and dropping empty entries stops a "\r\n" pair from
            // producing blank lines.
            string[] messages = this.formattedMessage.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Height is the top and bottom panels, plus the middle padding, plus 19 per line.
            // Three lines give 25 + 30 + 20 + 57 = 132.
            Height = (PanelTop.Height + PanelBottom.Height) + (PanelMiddle.Padding.Top + PanelMiddle.Padding.Bottom);
            int lineHeight = 19;
            List<DarkLabel> listLabels = new List<DarkLabel>();
            foreach (string message in messages)
            {
                listLabels.Add(new DarkLabel()
                {
                    Dock = DockStyle.Top,
                    Font = new Font("Microsoft Sans Serif", 8f),
                    Padding = new System.Windows.Forms.Padding(2),
                    AutoSize = true,
                    Text = message
                });
            }
            Height += messages.Length * lineHeight;
            // Top-docked controls stack with the last one in the collection outermost, so
            // reversing puts the first message at the top.
            listLabels.Reverse();
            PanelMiddle.Controls.AddRange(listLabels.ToArray());
        }

        private void InitializeComponent()
        {
            PanelBottom = new Panel();
            PanelTop = new Panel();
            PanelMiddle = new Panel();
            BTN_Confirm = new DarkButton();
            BTN_Abort = new DarkButton();
            LabelTitle = new DarkLabel();
            PanelBottom.SuspendLayout();
            PanelTop.SuspendLayout();
            SuspendLayout();
            // 
            // PanelBottom
            // 
            PanelBottom.Controls.Add(BTN_Abort);
            PanelBottom.Controls.Add(BTN_Confirm);
            PanelBottom.Dock = DockStyle.Bottom;
            PanelBottom.Location = new Point(0, 149);
            PanelBottom.Name = "PanelBottom";
            PanelBottom.Size = new Size(386, 30);
            PanelBottom.TabIndex = 0;
            // 
            // PanelTop
            // 
            PanelTop.BorderStyle = BorderStyle.FixedSingle;
            PanelTop.Controls.Add(LabelTitle);
            PanelTop.Dock = DockStyle.Top;
            PanelTop.Location = new Point(0, 0);
            PanelTop.Name = "PanelTop";
            PanelTop.Size = new Size(386, 25);
            PanelTop.TabIndex = 1;
            // 
            // PanelMiddle
            // 
            PanelMiddle.Dock = DockStyle.Fill;
            PanelMiddle.Location = new Point(0, 25);
            PanelMiddle.Name = "PanelMiddle";
            PanelMiddle.Padding = new Padding(10);
            PanelMiddle.Size = new Size(386, 124);
            PanelMiddle.TabIndex = 2;
            // 
            // BTN_Confirm
            // 
            BTN_Confirm.Location = new Point(84, 4);
            BTN_Confirm.Name = "BTN_Confirm";
            BTN_Confirm.Padding = new Padding(5);
            BTN_Confirm.Size = new Size(94, 23);
            BTN_Confirm.TabIndex = 0;
            BTN_Confirm.Text = "Accept";
            // 
            // BTN_Abort
            // 
            BTN_Abort.Location = new Point(207, 4);
            BTN_Abort.Name = "BTN_Abort";
            BTN_Abort.Padding = new Padding(5);
            BTN_Abort.Size = new Size(94, 23);
            BTN_Abort.TabIndex = 1;
            BTN_Abort.Text = "Cancel";
            // 
            // LabelTitle
            // 
            LabelTitle.Dock = DockStyle.Fill;
            LabelTitle.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)204);
            LabelTitle.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            LabelTitle.Location = new Point(0, 0);
            LabelTitle.Name = "LabelTitle";
            LabelTitle.Size = new Size(384, 23);
            LabelTitle.TabIndex = 0;
            LabelTitle.Text = "Unnamed";
            LabelTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // MissionCheckerUI
            // 
            ClientSize = new Size(386, 179);
            Controls.Add(PanelMiddle);
            Controls.Add(PanelTop);
            Controls.Add(PanelBottom);
            FlatBorder = true;
            FormBorderStyle = FormBorderStyle.None;
            Name = "MissionCheckerUI";
            StartPosition = FormStartPosition.CenterScreen;
            PanelBottom.ResumeLayout(false);
            PanelTop.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
