/*
 * Main window of the server program: it shows the server's state with one progress row per
 * connected client, edits settings, and imports and lists barcodes and templates. The constructor
 * builds the controls, forces a window handle, subscribes to Program.Server events and binds the
 * two grids to Program.Barcodes.Items and Program.Templates.Items. Server events are queued to the
 * window with BeginInvoke, except a connect, which uses Invoke. The port and export format are
 * written to Properties.Settings.Default by change handlers, while the export directory and
 * auto-start flag are data-bound in InitializeComponent. Dispose removes the server subscriptions.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZentaVia
{
    /// <summary>
    /// Главное окно: сервер и подключённые клиенты, настройки, списки штрих-кодов и шаблонов.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Stays null unless the designer adds components, which is why Dispose checks it before
        /// disposing.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TabControl tabControl;
        private TabPage tpServer;
        private Panel pnlServer;
        private Button btnStart;
        private Label lblClients;
        private ProgressList progressList;
        private TabPage tpSettings;
        private Label lblPort;
        private NumericUpDown nudPort;
        private Label lblExportDirectory;
        private TextBox txtExportDirectory;
        private Button btnBrowse;
        private Label lblExportFormat;
        private ComboBox cbExportFormat;
        private CheckBox cbStartAtRun;
        private TabPage tpBarcodes;
        private DataGridView dgvBarcodes;
        private Button btnImportBarcodes;
        private TabPage tpTemplates;
        private DataGridView dgvTemplates;
        private Button btnImportTemplates;

        public MainForm()
        {
            InitializeComponent();
            // события сервера приходят из его потоков и передаются в окно через его дескриптор,
            // который нужен и тогда, когда окно скрыто при запуске
            CreateHandle();
            // Start and stop go through Program.StartMenuItem_Click; the form only reflects the
            // outcome when IsWorkingChanged fires.
            btnStart.Click += new EventHandler(Program.StartMenuItem_Click);
            Program.Server.IsWorkingChanged += new EventHandler(Server_StateChanged);
            Program.Server.ClientCountChanged += new EventHandler(Server_StateChanged);
            Program.Server.ClientConnected += new DataServer.ClientStateEventHandler(Server_ClientConnected);
            Program.Server.ClientDisconnected += new DataServer.ClientStateEventHandler(Server_ClientDisconnected);
            // Draws the current state once, because the handlers above run only when the server
            // raises an event.
            UpdateServerState();
            // If the stored port differs from the designer's 5746, this raises ValueChanged, which
            // writes the same value back to settings and Program.Server.Port. A stored 0 is below
            // Minimum 1 and throws here.
            nudPort.Value = Properties.Settings.Default.Port;
            // Selecting "txt" or "xls" raises SelectedIndexChanged, which stores the same string
            // back into settings.
            cbExportFormat.SelectedItem = Properties.Settings.Default.ExportFormat;
            dgvBarcodes.DataSource = Program.Barcodes.Items;
            dgvTemplates.DataSource = Program.Templates.Items;
        }

        /// <summary>
        /// Cancelling the dialog imports nothing. The extension is lowercased, so "Data.XLSX" gives
        /// ".xlsx" and goes to ImportFromExcel. Every other extension, including files picked under
        /// "all files", goes to ImportFromText.
        /// </summary>
        void Import(DataImporter importer)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Текст и Excel (*.txt;*.xls;*.xlsx)|*.txt;*.xls;*.xlsx|Все файлы (*.*)|*.*";
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                string extension = Path.GetExtension(dialog.FileName).ToLower();
                if (extension == ".xls" || extension == ".xlsx")
                {
                    importer.ImportFromExcel(dialog.FileName);
                }
                else
                {
                    importer.ImportFromText(dialog.FileName);
                }
            }
        }

        void btnImportBarcodes_Click(object sender, EventArgs e)
        {
            Import(Program.Barcodes);
        }

        void btnImportTemplates_Click(object sender, EventArgs e)
        {
            Import(Program.Templates);
        }

        void nudPort_ValueChanged(object sender, EventArgs e)
        {
            // The control's range of 1..65535 keeps this value within ushort.
            Properties.Settings.Default.Port = (ushort)nudPort.Value;
            Program.Server.Port = Properties.Settings.Default.Port;
        }

        void cbExportFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.ExportFormat = (string)cbExportFormat.SelectedItem;
        }

        void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // The dialog opens at the current text. A chosen path written to the text box
                // reaches Settings.ExportDirectory through the OnPropertyChanged binding set in
                // InitializeComponent.
                dialog.SelectedPath = txtExportDirectory.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtExportDirectory.Text = dialog.SelectedPath;
                }
            }
        }

        void Server_StateChanged(object sender, EventArgs e)
        {
            // Shared by IsWorkingChanged and ClientCountChanged. BeginInvoke queues the redraw
            // without making the server's thread wait for the window.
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
            // The row is found by its client. Because the connect handler waits until the row is
            // added, a disconnect raised after it finds the row in the list.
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
            // Program.Server outlives this form, so without these removals its events would keep
            // calling BeginInvoke on a disposed form. A new delegate instance removes the old one
            // because delegates compare by target and method.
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
            this.tpSettings = new System.Windows.Forms.TabPage();
            this.lblPort = new System.Windows.Forms.Label();
            this.nudPort = new System.Windows.Forms.NumericUpDown();
            this.lblExportDirectory = new System.Windows.Forms.Label();
            this.txtExportDirectory = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblExportFormat = new System.Windows.Forms.Label();
            this.cbExportFormat = new System.Windows.Forms.ComboBox();
            this.cbStartAtRun = new System.Windows.Forms.CheckBox();
            this.tpBarcodes = new System.Windows.Forms.TabPage();
            this.dgvBarcodes = new System.Windows.Forms.DataGridView();
            this.btnImportBarcodes = new System.Windows.Forms.Button();
            this.tpTemplates = new System.Windows.Forms.TabPage();
            this.dgvTemplates = new System.Windows.Forms.DataGridView();
            this.btnImportTemplates = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.tpServer.SuspendLayout();
            this.pnlServer.SuspendLayout();
            this.tpSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).BeginInit();
            this.tpBarcodes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvBarcodes)).BeginInit();
            this.tpTemplates.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTemplates)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tpServer);
            this.tabControl.Controls.Add(this.tpBarcodes);
            this.tabControl.Controls.Add(this.tpTemplates);
            this.tabControl.Controls.Add(this.tpSettings);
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
            // tpSettings
            // 
            this.tpSettings.Controls.Add(this.lblPort);
            this.tpSettings.Controls.Add(this.nudPort);
            this.tpSettings.Controls.Add(this.lblExportDirectory);
            this.tpSettings.Controls.Add(this.txtExportDirectory);
            this.tpSettings.Controls.Add(this.btnBrowse);
            this.tpSettings.Controls.Add(this.lblExportFormat);
            this.tpSettings.Controls.Add(this.cbExportFormat);
            this.tpSettings.Controls.Add(this.cbStartAtRun);
            this.tpSettings.Location = new System.Drawing.Point(4, 22);
            this.tpSettings.Name = "tpSettings";
            this.tpSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tpSettings.Size = new System.Drawing.Size(576, 415);
            this.tpSettings.TabIndex = 3;
            this.tpSettings.Text = "Настройки";
            this.tpSettings.UseVisualStyleBackColor = true;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(6, 12);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(35, 13);
            this.lblPort.TabIndex = 0;
            this.lblPort.Text = "Порт:";
            // 
            // nudPort
            // 
            this.nudPort.Location = new System.Drawing.Point(130, 10);
            this.nudPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.nudPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudPort.Name = "nudPort";
            this.nudPort.Size = new System.Drawing.Size(80, 20);
            this.nudPort.TabIndex = 1;
            this.nudPort.Value = new decimal(new int[] { 5746, 0, 0, 0 });
            this.nudPort.ValueChanged += new System.EventHandler(this.nudPort_ValueChanged);
            // 
            // lblExportDirectory
            // 
            this.lblExportDirectory.AutoSize = true;
            this.lblExportDirectory.Location = new System.Drawing.Point(6, 41);
            this.lblExportDirectory.Name = "lblExportDirectory";
            this.lblExportDirectory.Size = new System.Drawing.Size(105, 13);
            this.lblExportDirectory.TabIndex = 2;
            this.lblExportDirectory.Text = "Каталог выгрузки:";
            // 
            // txtExportDirectory
            // 
            this.txtExportDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtExportDirectory.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::ZentaVia.Properties.Settings.Default, "ExportDirectory", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.txtExportDirectory.Location = new System.Drawing.Point(130, 38);
            this.txtExportDirectory.Name = "txtExportDirectory";
            this.txtExportDirectory.Size = new System.Drawing.Size(400, 20);
            this.txtExportDirectory.TabIndex = 3;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowse.Location = new System.Drawing.Point(536, 36);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(32, 23);
            this.btnBrowse.TabIndex = 4;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblExportFormat
            // 
            this.lblExportFormat.AutoSize = true;
            this.lblExportFormat.Location = new System.Drawing.Point(6, 69);
            this.lblExportFormat.Name = "lblExportFormat";
            this.lblExportFormat.Size = new System.Drawing.Size(104, 13);
            this.lblExportFormat.TabIndex = 5;
            this.lblExportFormat.Text = "Формат выгрузки:";
            // 
            // cbExportFormat
            // 
            this.cbExportFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbExportFormat.Items.AddRange(new object[] { "txt", "xls" });
            this.cbExportFormat.Location = new System.Drawing.Point(130, 66);
            this.cbExportFormat.Name = "cbExportFormat";
            this.cbExportFormat.Size = new System.Drawing.Size(80, 21);
            this.cbExportFormat.TabIndex = 6;
            this.cbExportFormat.SelectedIndexChanged += new System.EventHandler(this.cbExportFormat_SelectedIndexChanged);
            // 
            // cbStartAtRun
            // 
            this.cbStartAtRun.AutoSize = true;
            this.cbStartAtRun.DataBindings.Add(new System.Windows.Forms.Binding("Checked", global::ZentaVia.Properties.Settings.Default, "StartAtRun", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.cbStartAtRun.Location = new System.Drawing.Point(9, 96);
            this.cbStartAtRun.Name = "cbStartAtRun";
            this.cbStartAtRun.Size = new System.Drawing.Size(230, 17);
            this.cbStartAtRun.TabIndex = 7;
            this.cbStartAtRun.Text = "Запускать сервер при старте программы";
            this.cbStartAtRun.UseVisualStyleBackColor = true;
            // 
            // tpBarcodes
            // 
            this.tpBarcodes.Controls.Add(this.dgvBarcodes);
            this.tpBarcodes.Controls.Add(this.btnImportBarcodes);
            this.tpBarcodes.Location = new System.Drawing.Point(4, 22);
            this.tpBarcodes.Name = "tpBarcodes";
            this.tpBarcodes.Padding = new System.Windows.Forms.Padding(3);
            this.tpBarcodes.Size = new System.Drawing.Size(576, 415);
            this.tpBarcodes.TabIndex = 1;
            this.tpBarcodes.Text = "Штрих-коды";
            this.tpBarcodes.UseVisualStyleBackColor = true;
            // 
            // dgvBarcodes
            // 
            this.dgvBarcodes.AllowUserToAddRows = false;
            this.dgvBarcodes.AllowUserToDeleteRows = false;
            this.dgvBarcodes.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvBarcodes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvBarcodes.Location = new System.Drawing.Point(3, 26);
            this.dgvBarcodes.Name = "dgvBarcodes";
            this.dgvBarcodes.ReadOnly = true;
            this.dgvBarcodes.Size = new System.Drawing.Size(570, 386);
            this.dgvBarcodes.TabIndex = 1;
            // 
            // btnImportBarcodes
            // 
            this.btnImportBarcodes.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnImportBarcodes.Location = new System.Drawing.Point(3, 3);
            this.btnImportBarcodes.Name = "btnImportBarcodes";
            this.btnImportBarcodes.Size = new System.Drawing.Size(570, 23);
            this.btnImportBarcodes.TabIndex = 0;
            this.btnImportBarcodes.Text = "Импорт штрих-кодов...";
            this.btnImportBarcodes.UseVisualStyleBackColor = true;
            this.btnImportBarcodes.Click += new System.EventHandler(this.btnImportBarcodes_Click);
            // 
            // tpTemplates
            // 
            this.tpTemplates.Controls.Add(this.dgvTemplates);
            this.tpTemplates.Controls.Add(this.btnImportTemplates);
            this.tpTemplates.Location = new System.Drawing.Point(4, 22);
            this.tpTemplates.Name = "tpTemplates";
            this.tpTemplates.Padding = new System.Windows.Forms.Padding(3);
            this.tpTemplates.Size = new System.Drawing.Size(576, 415);
            this.tpTemplates.TabIndex = 2;
            this.tpTemplates.Text = "Шаблоны";
            this.tpTemplates.UseVisualStyleBackColor = true;
            // 
            // dgvTemplates
            // 
            this.dgvTemplates.AllowUserToAddRows = false;
            this.dgvTemplates.AllowUserToDeleteRows = false;
            this.dgvTemplates.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvTemplates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvTemplates.Location = new System.Drawing.Point(3, 26);
            this.dgvTemplates.Name = "dgvTemplates";
            this.dgvTemplates.ReadOnly = true;
            this.dgvTemplates.Size = new System.Drawing.Size(570, 386);
            this.dgvTemplates.TabIndex = 1;
            // 
            // btnImportTemplates
            // 
            this.btnImportTemplates.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnImportTemplates.Location = new System.Drawing.Point(3, 3);
            this.btnImportTemplates.Name = "btnImportTemplates";
            this.btnImportTemplates.Size = new System.Drawing.Size(570, 23);
            this.btnImportTemplates.TabIndex = 0;
            this.btnImportTemplates.Text = "Импорт шаблонов...";
            this.btnImportTemplates.UseVisualStyleBackColor = true;
            this.btnImportTemplates.Click += new System.EventHandler(this.btnImportTemplates_Click);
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
            this.tpSettings.ResumeLayout(false);
            this.tpSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).EndInit();
            this.tpBarcodes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvBarcodes)).EndInit();
            this.tpTemplates.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTemplates)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
