/*
 * Drives Program.Server over real loopback TCP connections, sending requests as a terminal would
 * and checking the replies, the exported count files and the main window. One ServerFixture starts
 * the server on a free port for the whole class. All tests share that server, Program.Barcodes,
 * Program.Templates and Properties.Settings.Default, so parallel runs are disabled. Integers go
 * over the wire big-endian, and strings as a four-byte length followed by UTF-8 bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZentaVia.Tests
{
    public class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            // Port 0 lets the OS pick an unused port, and the listener is stopped again so the
            // server can bind that port in Start.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Program.Server.Port = (ushort)((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Program.Server.Start();
        }

        public void Dispose()
        {
            Program.Server.Stop();
        }
    }

    public class ServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test exports into its own directory,
        /// which does not exist yet.
        /// </summary>
        readonly string exportDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ServerTests()
        {
            Properties.Settings.Default.ExportDirectory = exportDirectory;
            Properties.Settings.Default.ExportFormat = "txt";
        }

        static byte[] Int(int value)
        {
            // Produces big-endian bytes, so Int(2) gives 00 00 00 02.
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }

        static byte[] Long(long value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }

        static TcpClient Connect()
        {
            // Attempts 0 to 49 sleep 100 ms after a SocketException, and a failure on attempt 50
            // is thrown, about five seconds in all.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", Program.Server.Port);
                }
                catch (SocketException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Sends the request as a terminal does and reads the reply until the server closes the connection.
        /// </summary>
        static byte[] Exchange(params byte[][] request)
        {
            using (TcpClient client = Connect())
            {
                NetworkStream stream = client.GetStream();
                byte[] bytes = request.SelectMany(part => part).ToArray();
                stream.Write(bytes, 0, bytes.Length);
                // Closing only the send half lets the server see the end of the request while the
                // reply can still be read.
                client.Client.Shutdown(SocketShutdown.Send);
                MemoryStream reply = new MemoryStream();
                stream.CopyTo(reply);
                return reply.ToArray();
            }
        }

        static byte[] Product(string template, string description, string cost)
        {
            // Each field becomes its UTF-8 byte count, then its bytes: "Молоко" has six two-byte
            // letters, so its prefix is 00 00 00 0C.
            return new[] { template, description, cost }
                .SelectMany(text => Int(Encoding.UTF8.GetByteCount(text)).Concat(Encoding.UTF8.GetBytes(text)))
                .ToArray();
        }

        [Theory]
        [InlineData("txt")]
        [InlineData("xls")]
        public void CountsAreExportedInTheChosenFormat(string format)
        {
            Properties.Settings.Default.ExportFormat = format;

            // Request type 0 carries an entry count, here 2, followed by that many pairs of an
            // 8-byte barcode and a 4-byte count.
            Exchange(new byte[] { 0 }, Int(2), Long(4607001234567), Int(3), Long(4600000000017), Int(12));

            string file = Assert.Single(Directory.GetFiles(exportDirectory));
            Assert.Matches(@"^\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.\d{3}_127\.0\.0\.1-\d+\." + format + "$", Path.GetFileName(file));
            string[] lines = File.ReadAllLines(file);
            if (format == "xls")
            {
                DataImporter importer = new DataImporter();
                importer.ImportFromExcel(file);
                // The first column lands in Template and the count lands in Description.
                lines = importer.Items.Select(item => item.Template + ": " + item.Description).ToArray();
            }
            Assert.Equal(new[] { "4600000000017: 12", "4607001234567: 3" }, lines.OrderBy(line => line));
        }

        [Fact]
        public void ProductRequestGetsBarcodesNotMatchedByTemplatesThenTemplates()
        {
            // These lists are shared with other tests, so they are cleared before the known
            // content is loaded.
            Program.Barcodes.Items.Clear();
            Program.Templates.Items.Clear();
            Program.Barcodes.ReadFromText("4600000000017|Молоко|50\r\n2100000000012|Сыр|0\r\n");
            Program.Templates.ReadFromText("21\\d+|Весовой товар|420\r\n");

            byte[] reply = Exchange(new byte[] { 1 });

            // 2100000000012 matches 21\d+, so only the other barcode is sent, followed by the
            // template, which gives a count of 2.
            byte[] expected = Int(2).Concat(Product("4600000000017", "Молоко", "50"))
                .Concat(Product("21\\d+", "Весовой товар", "420")).ToArray();
            Assert.Equal(expected, reply);
        }

        [Fact]
        public void StreamCutShortExportsNothingAndServerGoesOn()
        {
            // Two entries are announced but only one is sent, so there must be no reply and no
            // export directory. A later complete request must still be served.
            byte[] reply = Exchange(new byte[] { 0 }, Int(2), Long(4607001234567), Int(3));

            Assert.Empty(reply);
            Assert.False(Directory.Exists(exportDirectory));
            Exchange(new byte[] { 0 }, Int(1), Long(4607001234567), Int(3));
            Assert.Single(Directory.GetFiles(exportDirectory));
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls for up to ten seconds and pumps this thread's message queue, where the form
            // lives, so that the form can process its window messages.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        [Fact]
        public void MainWindowListsConnectedClientsUntilTheyDisconnect()
        {
            DataClient connected = null;
            DataServer.ClientStateEventHandler handler = (sender, client) => connected = client;
            Program.Server.ClientConnected += handler;
            using (MainForm form = new MainForm())
            {
                ProgressList list = (ProgressList)form.Controls.Find("progressList", true).Single();
                TcpClient terminal = Connect();
                WaitFor(() => connected != null && list.IndexOf(connected) == 0);
                terminal.Close();
                WaitFor(() => list.IndexOf(connected) == -1);
            }
            // The server outlives this test, so the handler is removed to keep it from capturing
            // later connections.
            Program.Server.ClientConnected -= handler;
        }

        [Fact]
        public void SettingsEditedInTheMainWindowTakeEffect()
        {
            ushort port = Program.Server.Port;
            using (MainForm form = new MainForm())
            {
                NumericUpDown nudPort = (NumericUpDown)form.Controls.Find("nudPort", true).Single();
                // The setting and the running server's port must both follow the control. The old
                // port is restored afterwards because other tests connect through
                // Program.Server.Port.
                nudPort.Value = port + 1;
                Assert.Equal(port + 1, Properties.Settings.Default.Port);
                Assert.Equal(port + 1, Program.Server.Port);
                nudPort.Value = port;

                ((ComboBox)form.Controls.Find("cbExportFormat", true).Single()).SelectedItem = "xls";
                Assert.Equal("xls", Properties.Settings.Default.ExportFormat);
            }
        }
    }
}
