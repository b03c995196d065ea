/*
 * Shows a read-only multiline text box in a side panel that collapses to a 20-pixel strip or
 * expands again when the strip on its left edge is clicked. Collapsing and expanding keep the
 * right edge in place by moving Location by the width difference. Both run through Invoke, so
 * other threads can call them once the control's handle exists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Controls;

namespace MissionCheckerPlugin
{
    public class MissionCheckerControl : UserControl
    {
        private Panel panel1;
        public DarkTextBox TB_CheckerList;
        private Panel HideShowBtn;
        private int WidthMax;
        private Panel panel2;
        private int WidthMin;

        public MissionCheckerControl()
        {
            InitializeComponent();
            Name = "MissionCheckerControl";
            // Read after InitializeComponent, so the designer width of 377 becomes the expanded
            // width.
            WidthMax = Width;
            WidthMin = 20;
            TB_CheckerList.ReadOnly = true;
            Height = 100;
            HideShowBtn.Click += HideShowBtn_Click;
        }

        private void HideShowBtn_Click(object sender, EventArgs e)
        {
            // Any width above the collapsed 20 counts as expanded, so a click always moves the
            // panel to one of the two fixed widths.
            if (Width > WidthMin)
            {
                MinimizePanel();
                return;
            }
            MaximizePanel();
        }

        public void MinimizePanel()
        {
            if (!IsHandleCreated)
            {
                return;
            }
            // Invoke needs a created handle, which is why earlier calls are dropped. Example:
            // going from 377 to 20 moves X right by 357, so the right edge stays where it was.
            this.Invoke((MethodInvoker)(() => {
                if (Width == WidthMin)
                {
                    return;
                }
                Width = WidthMin;
                TB_CheckerList.Visible = false;
                Location = new System.Drawing.Point(Location.X + WidthMax - WidthMin, Location.Y);
            }));
        }

        public void MaximizePanel()
        {
            if (!IsHandleCreated)
            {
                return;
            }
            this.Invoke((MethodInvoker)(() => {
                if (Width == WidthMax)
                {
                    return;
                }
                Width = WidthMax;
                TB_CheckerList.Visible = true;
                // Undoes the shift from MinimizePanel, moving X left by the same WidthMax -
                // WidthMin.
                Location = new System.Drawing.Point(Location.X - WidthMax + WidthMin, Location.Y);
            }));
        }

        private void InitializeComponent()
        {
            panel1 = new Panel();
            HideShowBtn = new Panel();
            TB_CheckerList = new DarkTextBox();
            panel2 = new Panel();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(HideShowBtn);
            panel1.Dock = DockStyle.Left;
            panel1.Location = new System.Drawing.Point(3, 3);
            panel1.Name = "panel1";
            panel1.Size = new Size(15, 149);
            panel1.TabIndex = 0;
            // 
            // HideShowBtn
            // 
            HideShowBtn.BorderStyle = BorderStyle.FixedSingle;
            HideShowBtn.Cursor = Cursors.Hand;
            HideShowBtn.Dock = DockStyle.Fill;
            HideShowBtn.Location = new System.Drawing.Point(0, 0);
            HideShowBtn.Name = "HideShowBtn";
            HideShowBtn.Size = new Size(15, 149);
            HideShowBtn.TabIndex = 0;
            // 
            // TB_CheckerList
            // 
            TB_CheckerList.BackColor = Color.FromArgb(69, 73, 74);
            TB_CheckerList.BorderStyle = BorderStyle.FixedSingle;
            TB_CheckerList.Dock = DockStyle.Fill;
            TB_CheckerList.ForeColor = Color.FromArgb(220, 220, 220);
            TB_CheckerList.Location = new System.Drawing.Point(18, 3);
            TB_CheckerList.Multiline = true;
            TB_CheckerList.Name = "TB_CheckerList";
            TB_CheckerList.Size = new Size(356, 149);
            TB_CheckerList.TabIndex = 1;
            // 
            // panel2
            // 
            panel2.Dock = DockStyle.Left;
            panel2.Location = new System.Drawing.Point(18, 3);
            panel2.Name = "panel2";
            panel2.Size = new Size(5, 149);
            panel2.TabIndex = 2;
            // 
            // MissionCheckerControl
            // 
            Controls.Add(TB_CheckerList);
            Controls.Add(panel2);
            Controls.Add(panel1);
            Name = "MissionCheckerControl";
            Padding = new Padding(3);
            Size = new Size(377, 155);
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
