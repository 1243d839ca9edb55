/*
 * Runs a tray application: it loads user settings into the two importers and the server,
 * optionally starts the server, and shows or hides the main window. The message loop is not tied
 * to any form; closing the main window, directly or through the tray's exit item, calls
 * Application.Exit. Main then stops the server and writes the importers' contents back into
 * settings. The tray menu toggles the window and the server, and its second item's caption follows
 * the server state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ZentaVia
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The icon must exist before IsWorkingChanged is subscribed, because the handler reads
            // NotifyIcon.ContextMenu. Subscribing before Start also lets a start-at-run update the
            // caption.
            InitializeNotifyIcon();
            // An empty setting becomes a "received" folder under the program's directory. This
            // value is saved with the other settings on exit.
            if (string.IsNullOrEmpty(Properties.Settings.Default.ExportDirectory))
            {
                Properties.Settings.Default.ExportDirectory = string.Format("{0}\\received",
                    Application.StartupPath);
            }
            Barcodes.ReadFromText(Properties.Settings.Default.Barcodes);
            Templates.ReadFromText(Properties.Settings.Default.Templates);
            Server.Port = Properties.Settings.Default.Port;
            Server.IsWorkingChanged += new EventHandler(server_IsWorkingChanged);
            if (Properties.Settings.Default.StartAtRun) Server.Start();
            MainForm = new MainForm();
            MainForm.FormClosed += new FormClosedEventHandler(MainForm_FormClosed);
            MainForm.Visible = !GetHideAtStartup();
            // Running without a form keeps the loop alive while the window is hidden. It returns
            // only after Application.Exit.
            Application.Run();
            if (Server.IsWorking) Server.Stop();
            Properties.Settings.Default.Barcodes = Barcodes.Items.ToString();
            Properties.Settings.Default.Templates = Templates.Items.ToString();
            Properties.Settings.Default.Save();
            DeInitializeNotifyIcon();
        }

        static void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
        }

        static void InitializeNotifyIcon()
        {
            NotifyIcon = new NotifyIcon();
            NotifyIcon.Text = "ZALNONEX Barcode PRO Server";
            NotifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(
                Application.ExecutablePath);
            NotifyIcon.Visible = true;
            NotifyIcon.MouseClick += new MouseEventHandler(NotifyIcon_MouseClick);
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.MenuItems.Add(new MenuItem("Показать/Скрыть", ShowMenuItem_Click));
            contextMenu.MenuItems.Add(new MenuItem("Запустить", StartMenuItem_Click));
            contextMenu.MenuItems.Add(new MenuItem("-"));
            contextMenu.MenuItems.Add(new MenuItem("Выход", ExitMenuItem_Click));
            NotifyIcon.ContextMenu = contextMenu;
        }

        /// <summary>
        /// Index 1 is the start/stop item, the second one added in InitializeNotifyIcon. Any
        /// reordering of the menu must keep this index in step.
        /// </summary>
        static void server_IsWorkingChanged(object sender, EventArgs e)
        {
            if (NotifyIcon.ContextMenu != null)
            {
                NotifyIcon.ContextMenu.MenuItems[1].Text = Server.IsWorking ? "Остановить" : "Запустить";
            }
        }

        /// <summary>
        /// MainForm stays null until Main creates it, which happens after the tray icon is already
        /// shown.
        /// </summary>
        static void ShowMenuItem_Click(object sender, EventArgs e)
        {
            if (MainForm == null) return;
            if (MainForm.Visible)
            {
                MainForm.Hide();
            }
            else
            {
                MainForm.Show();
            }
        }

        internal static void StartMenuItem_Click(object sender, EventArgs e)
        {
            if (Server.IsWorking)
            {
                Server.Stop();
            }
            else
            {
                Server.Start();
            }
        }

        /// <summary>
        /// Closing the form raises FormClosed, whose handler calls Application.Exit.
        /// </summary>
        static void ExitMenuItem_Click(object sender, EventArgs e)
        {
            if (MainForm != null)
            {
                MainForm.Close();
            }
            else
            {
                Application.Exit();
            }
        }

        static void DeInitializeNotifyIcon()
        {
            NotifyIcon.Visible = false;
            NotifyIcon.Dispose();
        }

        static void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ShowMenuItem_Click(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// These are static initializers, so the objects exist before Main runs.
        /// </summary>
        public static Logger Logger = new Logger();
        public static DataServer Server = new DataServer();
        public static DataImporter Barcodes = new DataImporter();
        public static DataImporter Templates = new DataImporter();
        static MainForm MainForm = null;
        static NotifyIcon NotifyIcon = null;

        /// <summary>
        /// args[0] is the program path, so only the first real argument is checked. The pattern
        /// matches anywhere in it and ignores case: "/hide", "-Hide" and "--HIDE" all match, the
        /// last through the optional any-character.
        /// </summary>
        public static bool GetHideAtStartup()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2) return false;
            return Regex.IsMatch(args[1], "(/|-).?hide", RegexOptions.IgnoreCase);
        }

        public static string GetApplicationPath()
        {
            string[] args = Environment.GetCommandLineArgs();
            return args[0];
        }

        /// <summary>
        /// Adds every barcode item, passes each template's Template value to Remove, then adds the
        /// template items. The removals run before any template is added, so they act only on
        /// entries from Barcodes.
        /// </summary>
        public static ProductList GetProductList()
        {
            ProductList list = new ProductList();
            foreach (ProductInfo item in Barcodes.Items)
            {
                list.Add(item);
            }
            foreach (ProductInfo item in Templates.Items)
            {
                list.Remove(item.Template);
            }
            foreach (ProductInfo item in Templates.Items)
            {
                list.Add(item);
            }
            return list;
        }
    }
}
