using System;
using System.Windows.Forms;

namespace ZentaVia
{
    /// <summary>
    /// Главное окно: сервер и подключённые клиенты.
    /// </summary>
    public class MainForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private TabControl tabControl;
        private TabPage tpServer;
        private Panel pnlServer;
        private Button btnStart;
        private Label lblClients;
        private ProgressList progressList;

        public MainForm()
        {
            InitializeComponent();
            // события сервера приходят из его потоков и передаются в окно через его дескриптор,
            // который нужен и тогда, когда окно скрыто при запуске
            CreateHandle();
            btnStart.Click += new EventHandler(Program.StartMenuItem_Click);
            Program.Server.IsWorkingChanged += new EventHandler(Server_StateChanged);
            Program.Server.ClientCountChanged += new EventHandler(Server_StateChanged);
            Program.Server.ClientConnected += new DataServer.ClientStateEventHandler(Server_ClientConnected);
            Program.Server.ClientDisconnected += new DataServer.ClientStateEventHandler(Server_ClientDisconnected);
            UpdateServerState();
        }

        void Server_StateChanged(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(UpdateServerState));
        }

        void UpdateServerState()
        {
            btnStart.Text = Program.Server.IsWorking ? "Остановить" : "Запустить";
            lblClients.Text = string.Format("Клиентов: {0}", Program.Server.ClientCount);
        }

        void Server_ClientConnected(object sender, DataClient client)
        {
            // Invoke, а не BeginInvoke: клиент начинает приём только после того,
            // как его ProgressItem подписан на ProgressChanged
            Invoke(new MethodInvoker(delegate { progressList.Add(new ProgressItem(client)); }));
        }

        void Server_ClientDisconnected(object sender, DataClient client)
        {
            BeginInvoke(new MethodInvoker(delegate { progressList.RemoveAt(progressList.IndexOf(client)); }));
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
            if (disposing)
            {
                Program.Server.IsWorkingChanged -= new EventHandler(Server_StateChanged);
                Program.Server.ClientCountChanged -= new EventHandler(Server_StateChanged);
                Program.Server.ClientConnected -= new DataServer.ClientStateEventHandler(Server_ClientConnected);
                Program.Server.ClientDisconnected -= new DataServer.ClientStateEventHandler(Server_ClientDisconnected);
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
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tpServer = new System.Windows.Forms.TabPage();
            this.progressList = new ZentaVia.ProgressList();
            this.pnlServer = new System.Windows.Forms.Panel();
            this.lblClients = new System.Windows.Forms.Label();
            this.btnStart = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.tpServer.SuspendLayout();
            this.pnlServer.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tpServer);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(584, 441);
            this.tabControl.TabIndex = 0;
            // 
            // tpServer
            // 
            this.tpServer.Controls.Add(this.progressList);
            this.tpServer.Controls.Add(this.pnlServer);
            this.tpServer.Location = new System.Drawing.Point(4, 22);
            this.tpServer.Name = "tpServer";
            this.tpServer.Padding = new System.Windows.Forms.Padding(3);
            this.tpServer.Size = new System.Drawing.Size(576, 415);
            this.tpServer.TabIndex = 0;
            this.tpServer.Text = "Сервер";
            this.tpServer.UseVisualStyleBackColor = true;
            // 
            // progressList
            // 
            this.progressList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressList.Location = new System.Drawing.Point(3, 38);
            this.progressList.Name = "progressList";
            this.progressList.Size = new System.Drawing.Size(570, 374);
            this.progressList.TabIndex = 1;
            // 
            // pnlServer
            // 
            this.pnlServer.Controls.Add(this.lblClients);
            this.pnlServer.Controls.Add(this.btnStart);
            this.pnlServer.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlServer.Location = new System.Drawing.Point(3, 3);
            this.pnlServer.Name = "pnlServer";
            this.pnlServer.Size = new System.Drawing.Size(570, 35);
            this.pnlServer.TabIndex = 0;
            // 
            // lblClients
            // 
            this.lblClients.AutoSize = true;
            this.lblClients.Location = new System.Drawing.Point(110, 9);
            this.lblClients.Name = "lblClients";
            this.lblClients.Size = new System.Drawing.Size(0, 13);
            this.lblClients.TabIndex = 1;
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(3, 4);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(100, 23);
            this.btnStart.TabIndex = 0;
            this.btnStart.UseVisualStyleBackColor = true;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 441);
            this.Controls.Add(this.tabControl);
            this.Name = "MainForm";
            this.Text = "ZALNONEX Barcode PRO Server";
            this.tabControl.ResumeLayout(false);
            this.tpServer.ResumeLayout(false);
            this.pnlServer.ResumeLayout(false);
            this.pnlServer.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
