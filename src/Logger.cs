/*
 * Writes timestamped messages to one log file per calendar day, runs a TCP server that hands each
 * client's received data to an exporter, and holds product records that can be read from
 * pipe-delimited text or an Excel sheet. Logger keeps an open file and writer that are touched
 * only under its lock, and it reopens the file when the stored date differs from today.
 * DataServer's accept loop runs on its own thread, wires each DataClient's Received and
 * Disconnected events to handlers, and keeps the client list and count under a lock. ProductInfo
 * converts between its three string fields, a "Template|Description|Cost" line and a
 * length-prefixed byte form. DataImporter fills a ProductList from text or from the first
 * worksheet of an Excel workbook.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;
using Microsoft.Office.Interop.Excel;

namespace ZentaVia
{
    /// <summary>
    /// Appends messages to a dated file, opening it on the first message and closing it only when
    /// the date check triggers a reopen.
    /// </summary>
    class Logger
    {
        #region Public declaration

        /// <summary>
        /// Severity of a message; Information has no case of its own in the switch and gets the
        /// "INFO" tag from the default branch.
        /// </summary>
        public enum MessageType
        {
            Information,
            Warning,
            Critical,
            Fatal
        }

        public Logger()
        {
            // Defaults to a "logs" folder beside the executable, with the product name as prefix
            // and spaces turned into underscores, so "My App" becomes "My_App".
            DirectoryPath = System.Windows.Forms.Application.StartupPath + "\\logs";
            NamePrefix = System.Windows.Forms.Application.ProductName.Replace(' ', '_');
            lastDate = DateTime.Now;
        }

        /// <summary>
        /// Добавление сообщения в лог-файл
        /// </summary>
        /// <param name="type">Тип сообщения</param>
        /// <param name="msg">Сообщение</param>
        public void AddMessage(MessageType type, string msg)
        {
            // The lock serializes open, close and write, because messages arrive from the listener
            // thread as well as from other callers.
            lock (lockObject)
            {
                DateTime now = DateTime.Now;
                // The file name gets today's date, giving a name of the form
                // <DirectoryPath>\<NamePrefix>_yyyy-MM-dd.log.
                string fileName = string.Format("{0}\\{1}_{2}.log", DirectoryPath, NamePrefix, now.ToString("yyyy-MM-dd"));

                // With no writable stream the file is opened; otherwise the date part of lastDate
                // is compared with today's, and if they differ the current file is closed and
                // today's is opened.
                if (!IsOpened)
                    Open(fileName);

                else if (DateTime.Compare(lastDate.Date, now.Date) != 0)
                {
                    Close();
                    Open(fileName);
                }
                
                string typeStr=string.Empty;
                switch (type)
                {
                    case MessageType.Warning:
                        typeStr = "WARNING";
                        break;
                    case MessageType.Critical:
                        typeStr = "CRITICAL";
                        break;
                    case MessageType.Fatal:
                        typeStr = "FATAL";
                        break;
                    default:
                        typeStr = "INFO";
                        break;
                }

                // Each line holds a millisecond timestamp, the bracketed tag and the text, such as
                // "dd.MM.yyyy HH:mm:ss.fff: [WARNING] text".
                string result = string.Format("{0}: [{1}] {2}", now.ToString("dd.MM.yyyy HH:mm:ss.fff"), typeStr, msg);
                WriteLine(result);
                
                // The same line is also written to the console.
                Console.WriteLine(result);
            }
        }

        /// <summary>
        /// Имя файла с логом.
        /// </summary>
        public string NamePrefix { get; set; }

        /// <summary>
        /// Путь к директории с логами.
        /// </summary>
        public string DirectoryPath { get; set; }

        #endregion

        #region Private implementation

        /// <summary>
        /// Дата последнего сообщения.
        /// </summary>
        private DateTime lastDate { get; set; }

        /// <summary>
        /// Стрим записи лога.
        /// </summary>
        private FileStream file = null;

        /// <summary>
        /// Объект для записи строки в лог-файл.
        /// </summary>
        private StreamWriter writer = null;

        /// <summary>
        /// Объект для блокировки при записи
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Проверяет, есть ли открытый лог-файл
        /// </summary>
        protected bool IsOpened
        {
            // False before the first Open and after Close, because both leave file as null.
            get { return file != null && file.CanWrite; }
        }

        /// <summary>
        /// Добавляет строку в лог-файл
        /// </summary>
        protected void WriteLine(string text)
        {
            // Flushing after every line puts each message into the file at once rather than
            // leaving it in the writer's buffer.
            writer.WriteLine(text);
            writer.Flush();
        }

        /// <summary>
        /// Creates the folder of the target path if it is absent, so the first Open on a new
        /// machine does not fail on a missing logs directory.
        /// </summary>
        private void ForceDirectory(string fileName)
        {
            string dirName = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(dirName))
                Directory.CreateDirectory(dirName);
        }

        /// <summary>
        /// Открывает файл для записи
        /// </summary>
        /// <param name="fileName">Путь к файлу</param>
        protected void Open(string fileName)
        {
            ForceDirectory(fileName);
            // OpenOrCreate followed by a seek to the end adds to an existing daily file instead of
            // overwriting it from the start.
            file = File.Open(fileName, FileMode.OpenOrCreate, FileAccess.Write);
            file.Seek(0, SeekOrigin.End);
            
            writer = new StreamWriter(file);
        }

        /// <summary>
        /// Закрывает текущий файл для записи
        /// </summary>
        protected void Close()
        {
            // яростно закрываем стрим и файл
            writer.Dispose();
            // Both references are cleared after disposal so that IsOpened reports false; Close
            // needs an open file, and AddMessage calls it only once IsOpened is true.
            writer = null;
            file.Dispose();
            file = null;
        }

        #endregion
    }

    /// <summary>
    /// Accepts TCP clients on Port, which defaults to 5746, and reports start, stop and connection
    /// changes through events.
    /// </summary>
    class DataServer
    {
        private List<DataClient> clients = new List<DataClient>();
        /// <summary>
        /// Mirrors clients.Count and is changed only through the ClientCount setter.
        /// </summary>
        private uint clientCount = 0;

        public delegate void ClientStateEventHandler(object sender, DataClient client);

        public DataServer()
            : this(5746)
        {
        }

        public DataServer(ushort port)
        {
            Port = port;
        }

        public ushort Port { get; set; }

        public uint ClientCount
        {
            get { return clientCount; }
            // Raises ClientCountChanged only on a real change, on the thread that changed the
            // list, which is the listener thread when a client connects.
            private set
            {
                if (value != clientCount)
                {
                    clientCount = value;
                    OnClientCountChanged(this, EventArgs.Empty);
                }
            }
        }

        public event System.EventHandler ClientCountChanged;

        protected void OnClientCountChanged(object sender, EventArgs e)
        {
            if (ClientCountChanged != null)
                ClientCountChanged(sender, e);
        }

        private bool isWorking = false;

        public bool IsWorking
        {
            get { return isWorking; }
            private set
            {
                if (value != isWorking)
                {
                    isWorking = value;
                    OnIsWorkingChanged(this, EventArgs.Empty);
                }
            }
        }

        public event System.EventHandler IsWorkingChanged;

        protected void OnIsWorkingChanged(object sender, EventArgs e)
        {
            if (IsWorkingChanged != null)
                IsWorkingChanged(sender, e);

            // The start or stop message is logged after the subscribers have run.
            Program.Logger.AddMessage(Logger.MessageType.Information, IsWorking ? "Сервер запущен." : "Сервер остановлен.");
        }

        public event ClientStateEventHandler ClientConnected;

        protected void OnClientConnected(object sender, DataClient client)
        {
            if (ClientConnected != null)
                ClientConnected(sender, client);
        }

        public event ClientStateEventHandler ClientDisconnected;

        protected void OnClientDisconnected(object sender, DataClient client)
        {
            if (ClientDisconnected != null)
                ClientDisconnected(sender, client);
        }

        private Thread listenerThread = null;
        private TcpListener listener = null;

        /// <summary>
        /// Set by Start and Stop, and checked by the accept loop before each wait.
        /// </summary>
        private bool IsAborted
        {
            get;
            set;
        }

        /// <summary>
        /// Runs on listenerThread and binds on all interfaces. AcceptTcpClient blocks; when Stop
        /// calls listener.Stop the blocking accept throws, the empty catch takes the exception, and
        /// the loop sees IsAborted and ends. Any other exception is also swallowed and the loop
        /// keeps accepting.
        /// </summary>
        private void listenerProc()
        {
            IsWorking = true;
            listener = new TcpListener(System.Net.IPAddress.Any, Port);
            listener.Start();

            while (!IsAborted)
            {
                try
                {
                    TcpClient socket = listener.AcceptTcpClient();

                    DataClient client = new DataClient(socket);
                    // The connect handler is called directly before the events are wired and
                    // before Start, so ClientConnected fires before any data from this client can
                    // be handled.
                    DataClient_Connected(client, EventArgs.Empty);
                    client.Received += new EventHandler(DataClient_Received);
                    client.Disconnected += new EventHandler(DataClient_Disconnected);
                    client.Start();

                    // The client joins the list after Start, under the same lock that the
                    // disconnect handler uses.
                    lock (clients)
                    {
                        clients.Add(client);
                        ClientCount = Convert.ToUInt32(clients.Count);
                    }
                }
                catch (Exception)
                {
                }
            }
            IsWorking = false;
        }

        /// <summary>
        /// Runs when a client reports received data. The export path is ExportDirectory, a
        /// millisecond timestamp, the client's address and port, and the configured extension, as
        /// in &lt;dir&gt;\yyyy-MM-dd_HH-mm-ss.fff_&lt;address&gt;-&lt;port&gt;.xls.
        /// </summary>
        private void DataClient_Received(object sender, EventArgs e)
        {
            DataClient client = sender as DataClient;
            Program.Logger.AddMessage(Logger.MessageType.Information, String.Format("Получены данные от {0}:{1}.", client.Address, client.Port));

            DataExporter exporter = new DataExporter(client.ReceivedData);
            string format = Properties.Settings.Default.ExportFormat;
            string fileName = Path.GetFullPath(string.Format("{0}\\{1}_{2}-{3}.{4}", Properties.Settings.Default.ExportDirectory, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss.fff"), client.Address, client.Port, format));

            // The comparison ignores case, so "xls" or "XLS" chooses Excel and any other value
            // writes text.
            if (String.Compare(format, "xls", true)==0)
                exporter.SaveAsExcel(fileName);
            else
                exporter.SaveAsText(fileName);
        }
        
        private void DataClient_Connected(object sender, EventArgs e)
        {
            DataClient client = sender as DataClient;
            Program.Logger.AddMessage(Logger.MessageType.Information, String.Format("{0}:{1} подключился.", client.Address, client.Port));
            OnClientConnected(this, client);
        }

        /// <summary>
        /// Removes the client and updates the count under the lock, then raises ClientDisconnected
        /// outside it.
        /// </summary>
        private void DataClient_Disconnected(object sender, EventArgs e)
        {
            DataClient client = sender as DataClient;
            Program.Logger.AddMessage(Logger.MessageType.Information, String.Format("{0}:{1} отключился.", client.Address, client.Port));
            lock (clients)
            {
                clients.Remove(client);
                ClientCount = Convert.ToUInt32(clients.Count);
            }
            OnClientDisconnected(this, client);
        }

        public void Start()
        {
            IsAborted = false;
            // A new thread is made on each Start; the TcpListener is created inside listenerProc,
            // not here.
            listenerThread = new Thread(listenerProc);
            listenerThread.Start();
        }

        public void Stop()
        {
            // The flag is set before the listener is stopped, so the exception thrown out of the
            // blocked accept ends the loop instead of leading to another accept.
            IsAborted = true;
            listener.Stop();
            lock (clients)
            {
                foreach (DataClient client in clients)
                    client.Stop();
            }

            // The thread reference is dropped without waiting; listenerProc sets IsWorking to
            // false when it exits.
            listenerThread = null;
        }

    }

    /// <summary>
    /// One product record with three string fields, whose text form is "Template|Description|Cost".
    /// </summary>
    class ProductInfo
    {
        public ProductInfo()
            : this(String.Empty, String.Empty, String.Empty)
        {
        }

        public ProductInfo(string str)
            : this(String.Empty, String.Empty, String.Empty)
        {
            // Absent parts stay empty and parts after the third are ignored, so "A|B" gives
            // Template "A", Description "B" and Cost "". A '|' inside a field shifts the fields
            // that follow.
            string[] parts = str.Split('|');
            if (parts.Length >= 1)
                Template = parts[0];
            if (parts.Length >= 2)
                Description = parts[1];
            if (parts.Length >= 3)
                Cost = parts[2];
        }

        public ProductInfo(string template, string desc, string cost)
        {
            Template = template;
            Description = desc;
            Cost = cost;
        }

        [DisplayName("Шаблон")]
        public string Template
        {
            get;
            set;
        }

        [DisplayName("Описание")]
        public string Description
        {
            get;
            set;
        }

        [DisplayName("Цена")]
        public string Cost
        {
            get;
            set;
        }

        public override string ToString()
        {
            return String.Format("{0}|{1}|{2}", Template, Description, Cost);
        }

        /// <summary>
        /// Serializes each field as a length prefix from DataClient.GetIntBytes followed by its
        /// bytes from DataClient.GetStringBytes, in the order Template, Description, Cost.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[][] arrays = new byte[3][] {
                DataClient.GetStringBytes(Template),
                DataClient.GetStringBytes(Description),
                DataClient.GetStringBytes(Cost)
            };

            // The size counts four bytes per prefix; fields of 2, 0 and 1 bytes give 2 + 0 + 1 +
            // 12 = 15 bytes.
            int fullLength = arrays[0].Length + arrays[1].Length + arrays[2].Length + 4 * arrays.Length;
            byte[] result = new byte[fullLength];

            int pos = 0;
            foreach (byte[] data in arrays)
            {
                byte[] length = DataClient.GetIntBytes(data.Length);
                Array.Copy(length, 0, result, pos, length.Length);
                pos += length.Length;

                Array.Copy(data, 0, result, pos, data.Length);
                pos += data.Length;
            }

            return result;
        }
    }

    /// <summary>
    /// A BindingList of products, so bound controls see each add and remove.
    /// </summary>
    class ProductList : BindingList<ProductInfo>
    {
        public override string ToString()
        {
            // One ToString line per item, ended with CRLF, the form ReadFromText splits apart
            // again.
            string res = string.Empty;
            foreach (ProductInfo info in this)
                res += info.ToString() + "\r\n";
            return res;
        }

        /// <summary>
        /// Deletes every item whose Template matches the pattern, ignoring case. After a removal i
        /// is decremented, so the item that moved into that slot is tested too. The method returns
        /// 0 whatever it removes.
        /// </summary>
        public int Remove(string pattern)
        {
            for (int i = 0; i < Count; ++i)
            {
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
                if (reg.IsMatch(this[i].Template))
                    base.RemoveAt(i--);
            }
            return 0;
        }
    }
    
    class DataImporter
    {
        public DataImporter() {
            Items = new ProductList();
        }

        public ProductList Items {
            get;
            private set;
        }

        /// <summary>
        /// Appends to Items without clearing them, and blank lines are dropped by the split.
        /// </summary>
        public void ReadFromText(string text)
        {
            string[] file = text.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in file)
                Items.Add(new ProductInfo(str));
        }

        /// <summary>
        /// Replaces Items with the non-empty lines of a UTF-8 text file, each parsed as a
        /// ProductInfo.
        /// </summary>
        public void ImportFromText(string fileName)
        {
            Items.Clear();
            
            using (FileStream file = File.OpenRead(fileName))
            using (StreamReader reader = new StreamReader(file, Encoding.UTF8))
            while (!reader.EndOfStream)
            {
                string text = reader.ReadLine();
                if (!string.IsNullOrEmpty(text))
                    Items.Add(new ProductInfo(text));
            }
        }

        public void ImportFromExcel(string fileName)
        {
            Items.Clear();

            // Both references start as null so that the finally block releases only what was
            // created.
            Microsoft.Office.Interop.Excel.Application application = null;
            Microsoft.Office.Interop.Excel.Workbook book = null;
            object missing = Type.Missing;
            try
            {
                // Runs a hidden, non-interactive Excel instance so that no dialog stops the
                // import.
                application = new Microsoft.Office.Interop.Excel.Application();
                application.DisplayAlerts = false;
                application.ScreenUpdating = false;
                application.Visible = false;
                application.UserControl = false;
                application.Interactive = false;

                book = application.Workbooks.Open(fileName, 0, false, 5, missing, missing, false, Microsoft.Office.Interop.Excel.XlPlatform.xlWindows, missing, true, false, 0, true, false, false);
                Microsoft.Office.Interop.Excel.Worksheet sheet = book.Sheets[1] as Microsoft.Office.Interop.Excel.Worksheet;

                bool endReached = false;
                // Reading starts at row 2, below a header row, taking columns 1 to 3 as template,
                // description and cost.
                int row = 2;
                do
                {
                    string[] data = new string[3];
                    for (int col = 0; col < 3; ++col)
                    {
                        Microsoft.Office.Interop.Excel.Range cell = sheet.Cells[row, col + 1] as Microsoft.Office.Interop.Excel.Range;
                        data[col] = Convert.ToString(cell.get_Value(Type.Missing));
                    }
                    // The first row with an empty first cell ends the import, so rows after a gap
                    // are not read.
                    endReached = string.IsNullOrEmpty(data[0]);
                    if (!endReached)
                        Items.Add(new ProductInfo(data[0], data[1], data[2]));
                    row++;
                }
                while (!endReached);
            }
            catch (Exception ex)
            {
                // Any failure is logged as Critical, and the items read before it stay in Items.
                Program.Logger.AddMessage(Logger.MessageType.Critical, "Ошибка выгрузки: " + ex.Message);
            }
            finally
            {
                // The workbook is closed with SaveChanges set to true under the same file name,
                // and then Excel is quit.
                if (book != null)
                    book.Close(true, fileName, missing);

                if (application != null)
                    application.Quit();
            }
        }
    }
}
