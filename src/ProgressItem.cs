/*
 * A row control for one connected client: it shows the client's address and port and mirrors the
 * client's ProgressChanged events on a progress bar. Each update is queued to the control with
 * BeginInvoke, so the bar is changed only on the control's own thread.
 */
using System;
using System.Windows.Forms;

namespace ZentaVia
{
    /// <summary>
    /// Подключённый клиент в списке ProgressList: его адрес и ход приёма данных.
    /// </summary>
    public class ProgressItem : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Label lblClient;
        private ProgressBar progressBar;

        public ProgressItem(DataClient client)
        {
            InitializeComponent();
            Client = client;
            lblClient.Text = string.Format("{0}:{1}", client.Address, client.Port);
            Client.ProgressChanged += new DataClient.ProgressEventHandler(Client_ProgressChanged);
        }

        public DataClient Client { get; private set; }

        void Client_ProgressChanged(object sender, int completed, int total)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                // Maximum is set before Value so that a completed count up to the new total fits.
                // For example, with an old Maximum of 100, setting Value to 150 first would throw
                // ArgumentOutOfRangeException even when the new total is 200.
                progressBar.Maximum = total;
                progressBar.Value = completed;
            }));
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
            this.lblClient = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblClient
            // 
            this.lblClient.Location = new System.Drawing.Point(3, 8);
            this.lblClient.Name = "lblClient";
            this.lblClient.Size = new System.Drawing.Size(150, 13);
            this.lblClient.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(159, 3);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(330, 23);
            this.progressBar.TabIndex = 1;
            // 
            // ProgressItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblClient);
            this.Controls.Add(this.progressBar);
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Name = "ProgressItem";
            this.Size = new System.Drawing.Size(492, 29);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
