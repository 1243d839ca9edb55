/*
 * Shows a scrollable vertical list of ProgressItem controls in a one-column TableLayoutPanel. The
 * private items list is kept in the same order as the table rows, so an index means the same entry
 * in both. Insert and RemoveAt shift the controls below the affected row to open or close a gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace ZentaVia
{
    public class ProgressList : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private TableLayoutPanel tlpList;

        public ProgressList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mirrors the table rows; every change goes through Insert or RemoveAt so the two stay
        /// aligned.
        /// </summary>
        List<ProgressItem> items = new List<ProgressItem>();

        /// <summary>
        /// Linear search comparing Client by reference. Returns -1 when no item holds the given
        /// client.
        /// </summary>
        public int IndexOf(DataClient client)
        {
            for (int i = 0; i < items.Count; i++)
            {
                ProgressItem item = items[i];
                if (item.Client == client) return i;
            }
            return -1;
        }

        public int IndexOf(ProgressItem item)
        {
            return items.IndexOf(item);
        }

        public void Add(ProgressItem item)
        {
            Insert(items.Count, item);
        }

        public void Insert(int index, ProgressItem item)
        {
            // Layout is suspended so the row shifts below are laid out once, at ResumeLayout.
            tlpList.SuspendLayout();
            tlpList.RowStyles.Insert(index, new RowStyle(SizeType.AutoSize));
            tlpList.RowCount++;
            // Walks from the bottom up so each control moves into a row already vacated; going
            // top-down would push a control onto a row still held by the next one. Example:
            // inserting at 0 with items in rows 0 and 1 moves row 1 to 2, then row 0 to 1.
            for (int i = tlpList.RowCount - 1; i >= index; i--)
            {
                Control control = tlpList.GetControlFromPosition(0, i);
                if (control != null)
                {
                    int row = tlpList.GetRow(control);
                    tlpList.SetRow(control, row + 1);
                }
            }
            tlpList.Controls.Add(item, 0, index);
            tlpList.ResumeLayout();

            items.Insert(index, item);
        }

        /// <summary>
        /// An item not in the list makes IndexOf return -1, and items[-1] in RemoveAt then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Remove(ProgressItem item)
        {

            RemoveAt(IndexOf(item));
        }

        public void RemoveAt(int index)
        {
            tlpList.SuspendLayout();
            ProgressItem item = items[index];
            tlpList.Controls.Remove(item);
            // The removed control's row is now empty, so the shift starts there and moves every
            // later control up one row.
            for (int i = index; i < tlpList.RowCount; i++)
            {
                Control control = tlpList.GetControlFromPosition(0, i);
                if (control != null)
                {
                    int row = tlpList.GetRow(control);
                    tlpList.SetRow(control, row - 1);
                }
            }
            tlpList.RowCount--;
            tlpList.ResumeLayout();

            items.RemoveAt(index);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.tlpList = new System.Windows.Forms.TableLayoutPanel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.tlpList);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(498, 399);
            this.panel1.TabIndex = 0;
            // 
            // tlpList
            // 
            this.tlpList.AutoSize = true;
            this.tlpList.ColumnCount = 1;
            this.tlpList.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpList.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpList.Location = new System.Drawing.Point(0, 0);
            this.tlpList.Name = "tlpList";
            this.tlpList.RowCount = 1;
            this.tlpList.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpList.Size = new System.Drawing.Size(496, 0);
            this.tlpList.TabIndex = 0;
            // 
            // ProgressList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "ProgressList";
            this.Size = new System.Drawing.Size(498, 399);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
