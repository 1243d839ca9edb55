/*
 * Serves one TCP connection on its own thread. Start launches ReceiveProc, which reads a one-byte
 * command and then either stores key/count pairs in ReceivedData or sends the product list back,
 * before closing the socket. Numbers on the wire are big-endian, and the static helpers reverse
 * BitConverter's byte order to read and write them on a little-endian host. ProgressChanged and
 * Received are raised on the worker thread, so their handlers run there too, and Disconnected
 * fires once the session ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Net;
using System.Collections;

namespace ZentaVia
{
    /// <summary>
    /// Класс, предназначенный для взаимодействия с клиентом.
    /// В ходе его работы будут определены приходящие от клиента данные и их размер.
    /// </summary>
    public class DataClient
    {
        /// <summary>
        /// Command byte values, the first byte a client sends. ReceiveProc compares the byte
        /// against these, and any other value ends the session without a reply.
        /// </summary>
        public static readonly byte RECEIVE_DATA = 0;
        public static readonly byte CODE_REQUEST = 1;

        /// <summary>
        /// A repeated key overwrites the earlier count, so the last pair received wins. The table
        /// is filled from the worker thread.
        /// </summary>
        public Hashtable ReceivedData { get; private set; }

        public TcpClient TcpClient { get; private set; }

        /// <summary>
        /// The endpoint is read here, so the client must already be connected. The port fits in a
        /// ushort because IP ports lie in 0..65535.
        /// </summary>
        public DataClient(TcpClient client)
        {
            ReceivedData = new Hashtable();
            TcpClient = client;
            // No handler can be attached yet inside the constructor, so the Connected event this
            // setter raises reaches nobody. Through this class, subscribers can only observe
            // Disconnected.
            IsConnected = TcpClient.Connected;
            Address = ((IPEndPoint)TcpClient.Client.RemoteEndPoint).Address.ToString();
            Port = Convert.ToUInt16(((IPEndPoint)TcpClient.Client.RemoteEndPoint).Port);
        }

        public string Address { get; private set; }

        public ushort Port { get; private set; }

        public event EventHandler Received;

        protected void OnReceived(object sender, EventArgs e)
        {
            if (Received != null) Received(sender, e);
        }

        public delegate void ProgressEventHandler(object sender, int completed, int total);

        public event ProgressEventHandler ProgressChanged;

        protected void OnProgressChanged(object sender, int completed, int total)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(sender, completed, total);
            }
        }

        bool isConnected = false;

        /// <summary>
        /// The setter raises an event only on an actual change, so setting false twice fires
        /// Disconnected once.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            private set
            {
                if (value == isConnected) return;
                isConnected = value;
                if (isConnected)
                {
                    OnConnected(this, EventArgs.Empty);
                }
                else
                {
                    OnDisconnected(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler Connected;

        protected void OnConnected(object sender, EventArgs e)
        {
            if (Connected != null) Connected(sender, e);
        }

        public event EventHandler Disconnected;

        protected void OnDisconnected(object sender, EventArgs e)
        {
            if (Disconnected != null) Disconnected(sender, e);
        }

        /// <summary>
        /// The signed round trip leaves every byte value unchanged (0xC8 becomes -56, then 256 +
        /// -56 = 200), so the net effect is a reversal. For example, wire bytes 00 00 00 2A become
        /// 2A 00 00 00, which BitConverter reads as 42 on a little-endian host.
        /// </summary>
        public static byte[] FromJavaArray(byte[] bytes)
        {
            sbyte[] sbytes = new sbyte[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                sbytes[i] = (sbyte)bytes[i];
            }
            byte[] bs = new byte[bytes.Length];
            for (int i = 0; i < sbytes.Length; i++)
            {
                sbyte b = sbytes[i];
                if (b < 0)
                {
                    bs[i] = (byte)(256 + b);
                }
                else
                {
                    bs[i] = (byte)b;
                }
            }
            Array.Reverse(bs);
            return bs;
        }

        public static byte[] ToJavaArray(byte[] bytes)
        {
            return ToJavaArray(bytes, true);
        }

        /// <summary>
        /// Casting b - 256 to sbyte and back yields b again (200 → -56 → 200), so only the optional
        /// reversal changes the array. That reversal turns BitConverter's little-endian output into
        /// wire order.
        /// </summary>
        public static byte[] ToJavaArray(byte[] bytes, bool reverse)
        {
            byte[] bs = new byte[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                byte b = bytes[i];
                if (b > 127)
                {
                    sbyte sb = (sbyte)(b - 256);
                    bs[i] = (byte)sb;
                }
                else
                {
                    bs[i] = b;
                }
            }
            if (reverse)
            {
                Array.Reverse(bs);
            }
            return bs;
        }

        public static byte[] GetStringBytes(string str)
        {
            // UTF-8 bytes are already in stream order, so no reversal is applied.
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            return ToJavaArray(bytes, false);
        }

        /// <summary>
        /// Example: 1 gives 01 00 00 00 from BitConverter on a little-endian host, and 00 00 00 01
        /// after the reversal.
        /// </summary>
        public static byte[] GetIntBytes(int i)
        {
            byte[] bytes = BitConverter.GetBytes(i);
            return ToJavaArray(bytes);
        }

        public static int ReadInt(byte[] bytes)
        {
            byte[] jbytes =FromJavaArray(bytes);
            return BitConverter.ToInt32(jbytes, 0);
        }

        public static long ReadLong(byte[] bytes)
        {
            byte[] jbytes = FromJavaArray(bytes);
            return BitConverter.ToInt64(jbytes, 0);
        }

        /// <summary>
        /// A one-byte array reverses to itself, so this returns bytes[0].
        /// </summary>
        public static byte ReadByte(byte[] bytes)
        {
            byte[] jbytes = FromJavaArray(bytes);
            return jbytes[0];
        }

        /// <summary>
        /// Expects at least 12 bytes: an 8-byte long key followed by a 4-byte int value. For
        /// example, 00 00 00 00 00 00 00 05 followed by 00 00 00 03 gives key 5 and value 3. Each
        /// slice is copied out first because the readers reverse the whole array they are given.
        /// </summary>
        public static KeyValuePair<long, int> ReadPair(byte[] bytes)
        {
            byte[] jbytes = new byte[8];
            Array.Copy(bytes, 0, jbytes, 0, jbytes.Length);
            long key = ReadLong(jbytes);
            jbytes = new byte[4];
            Array.Copy(bytes, 8, jbytes, 0, jbytes.Length);
            int value = ReadInt(jbytes);
            return new KeyValuePair<long, int>(key, value);
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than requested, so this loops until the buffer is
        /// full. A return of zero means the peer closed the stream and becomes an
        /// EndOfStreamException.
        /// </summary>
        static void ReadExactly(Stream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                int readen = stream.Read(buffer, offset, buffer.Length - offset);
                if (readen <= 0) throw new EndOfStreamException();
                offset += readen;
            }
        }

        /// <summary>
        /// Any failure, including the peer dropping mid-message, is logged as a warning. In every
        /// case the client is then closed and IsConnected set to false, which raises Disconnected.
        /// </summary>
        void ReceiveProc()
        {
            try
            {
                NetworkStream stream = TcpClient.GetStream();
                byte[] rbuffer = new byte[1];
                ReadExactly(stream, rbuffer);
                int flag = DataClient.ReadByte(rbuffer);
                if (flag == RECEIVE_DATA)
                {
                    ReceiveData(stream);
                }
                else
                if (flag == CODE_REQUEST)
                {
                    SendProductData(stream);
                }
            }
            catch (Exception exp)
            {
                Program.Logger.AddMessage(Logger.MessageType.Warning, "Ошибка получение данных: " + exp.Message);
            }
            TcpClient.Close();
            IsConnected = false;
        }

        /// <summary>
        /// Reads a 4-byte count, then that many 12-byte pairs. A count of zero or less skips the
        /// loop but still raises Received. If the stream ends early, the exception escapes,
        /// Received is not raised, and the pairs already read stay in ReceivedData.
        /// </summary>
        void ReceiveData(Stream stream)
        {
            byte[] rbuffer = new byte[4];
            ReadExactly(stream, rbuffer);
            int count = DataClient.ReadInt(rbuffer);
            int index = 0;
            rbuffer = new byte[12];
            while (index < count)
            {
                ReadExactly(stream, rbuffer);
                KeyValuePair<long, int> pair = DataClient.ReadPair(rbuffer);
                ReceivedData[pair.Key] = pair.Value;
                index++;
                // Example: with a count of 3, handlers see (1,3), (2,3) and (3,3).
                OnProgressChanged(this, index, count);
                Thread.Sleep(0);
            }
            OnReceived(this, EventArgs.Empty);
        }

        /// <summary>
        /// Replies with a 4-byte item count followed by each item's own bytes. The list is built by
        /// Program.GetProductList at the moment of the request.
        /// </summary>
        void SendProductData(Stream stream)
        {
            ProductList list = Program.GetProductList();
            var bytes = DataClient.GetIntBytes(list.Count);
            stream.Write(bytes, 0, bytes.Length);
            foreach (ProductInfo item in list)
            {
                bytes = item.GetBytes();
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        Thread receiveThread;

        /// <summary>
        /// Each call creates and starts a new worker thread running ReceiveProc.
        /// </summary>
        public void Start()
        {
            receiveThread = new Thread(ReceiveProc);
            receiveThread.Start();
        }

        /// <summary>
        /// Closing the client makes a read blocked in ReceiveProc fail, so the worker logs the
        /// error and raises Disconnected. Dropping the reference does not stop the thread itself.
        /// </summary>
        public void Stop()
        {
            TcpClient.Close();
            receiveThread = null;
        }
    }
}
