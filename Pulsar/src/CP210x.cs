/*
 * Wraps a USB serial bridge as both a SerialPort and a native handle: line and byte I/O goes
 * through the port, while latch, configuration and product-string calls go through the vendor DLLs
 * with the handle. A port-based instance gets its handle by reflecting into the open SerialPort,
 * and Close and Open drop and rebuild port and handle together. Instances built from a raw handle
 * have no port; ToggleAll uses one only for WriteLatch. Most line and byte I/O takes a shared lock
 * so one thread's exchange is not interleaved with another's, and DLL calls routed through
 * HandleReturn report failure as CP210xException.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.IO.Ports;
using System.Threading;
using PrivoNex;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;

namespace Pulsar
{
    /// <summary>
    /// Carries the nonzero status code a DLL call returned.
    /// </summary>
    public class CP210xException : Exception
    {
        public int Status { get; private set; }

        public CP210xException(int status) : base()
        {
            this.Status = status;
        }
    }

    public class CP210x : IDisposable
    {
        /// <summary>
        /// Kept so Open can rebuild the port after Close; null for handle-based instances.
        /// </summary>
        private string _PortName;
        private SerialPort _Port;
        /// <summary>
        /// Guards the port so a write and its reply, as in SendLineGetLine, are not split by
        /// another thread.
        /// </summary>
        private object _Lock;
        /// <summary>
        /// Handle passed to the DLL calls; IntPtr.Zero after Close until Open fetches it again.
        /// </summary>
        private IntPtr _Handle;

        #region Unmanaged Functions

        [DllImport("CP210xManufacturing.dll")]
        static extern int CP210x_GetNumDevices(ref Int32 numOfDevices);
        [DllImport("CP210xManufacturing.dll")]
        static extern int CP210x_Open(int deviceNum, ref IntPtr handle);
        [DllImport("CP210xManufacturing.dll")]
        static extern int CP210x_Close(IntPtr handle);
        [DllImport("CP210xManufacturing.dll")]
        static extern int CP210x_GetPartNumber(IntPtr handle, byte[] lpbPartNum);
        [DllImport("CP210xManufacturing.dll")]
        static extern int CP210x_GetDeviceProductString(IntPtr handle, byte[] data, byte[] lpbLength, bool bConvertedToASCII);
        [DllImport("CP210xRuntime.dll")]
        static extern int CP210xRT_GetDeviceInterfaceString(IntPtr handle, byte[] data, byte[] lpbLength, bool bConvertedToASCII);
        [DllImport("CP210xRuntime.dll")]
        static extern int CP210xRT_WriteLatch(IntPtr handle, UInt16 mask, UInt16 latch);
        [DllImport("CP210xRuntime.dll")]
        static extern int CP210xRT_ReadLatch(IntPtr handle, UInt16[] lpLatch);
        [DllImport("CP210xManufacturing.dll")]
        static extern int CP210x_GetConfig(IntPtr handle, byte[] config, UInt16 length);
        [DllImport("CP210xManufacturing.dll")]
        static extern int CP210x_SetConfig(IntPtr handle, byte[] config, UInt16 length);
        [DllImport("CP210xManufacturing.dll")]
        static extern int CP210x_Reset(IntPtr handle);

        #endregion Unmanaged Functions

        /// <summary>
        /// Opens the port at once and pulls its handle, so construction throws if either step
        /// fails; GetAll catches that and skips the port.
        /// </summary>
        private CP210x(string port)
        {
            this._PortName = port;
            this._Lock = new object();

            this._Port = NewPort(port);
            this._Handle = GetHandle(_Port);
        }

        /// <summary>
        /// Leaves _Port and _PortName null, and Dispose then closes the handle through the DLL
        /// instead of disposing a port.
        /// </summary>
        private CP210x(IntPtr handle)
        {
            this._Lock = new object();
            this._Handle = handle;
        }

        public string ConnectionName
        {
            get { return _Port.PortName; }
        }

        public int ReadTimeout
        {
            get { return _Port.ReadTimeout; }
            set { _Port.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return _Port.WriteTimeout; }
            set { _Port.WriteTimeout = value; }
        }

        public StopBits StopBits
        {
            get { return _Port.StopBits; }
            set { _Port.StopBits = value; }
        }

        public Parity Parity
        {
            get { return _Port.Parity; }
            set { _Port.Parity = value; }
        }

        public string NewLine
        {
            get { return _Port.NewLine; }
            set { _Port.NewLine = value; }
        }

        /// <summary>
        /// Clamps a negative count to 0 before the cast to uint.
        /// </summary>
        public uint BytesToRead
        {
            get
            {
                if (_Port.BytesToRead < 0)
                    return 0;
                return (uint)_Port.BytesToRead;
            }
        }

        /// <summary>
        /// Disposes the port and lets go of its handle. Open then builds a new one and fetches the
        /// handle again.
        /// </summary>
        public void Close()
        {
            if (_Port != null)
            {
                _Port.Dispose();
                _Port = null;
                _Handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Does nothing while a port exists, so a second Open keeps the same port and handle.
        /// </summary>
        public void Open()
        {
            if (_Port == null)
            {
                _Port = NewPort(_PortName);
                _Handle = GetHandle(_Port);
            }
        }
        public void WriteLatch(UInt16 mask, UInt16 latch)
        {
            HandleReturn(CP210xRT_WriteLatch(this._Handle, mask, latch));
        }
        /// <summary>
        /// The configuration block is a fixed 678 bytes, the same size SetConfig demands.
        /// </summary>
        public byte[] GetConfig()
        {
            byte[] config = new byte[678];
            HandleReturn(CP210x_GetConfig(this._Handle, config, 678));
            return config;
        }

        public void SetConfig(byte[] config)
        {
            if (config.Length != 678)
                throw new ArgumentException("config must be 678 bytes long");
            HandleReturn(CP210x_SetConfig(this._Handle, config, 678));
        }

        /// <summary>
        /// Leaves the port open at the new rate whether or not it was open before.
        /// </summary>
        public void ChangeBaudRate(int baudRate)
        {
            if (_Port.IsOpen)
                _Port.Close();
            _Port.BaudRate = baudRate;
            _Port.Open();
        }

        public void SetTimeouts(int readTimeout, int writeTimeout)
        {
            _Port.ReadTimeout = readTimeout;
            _Port.WriteTimeout = writeTimeout;
        }

        public void ClearBuffers()
        {
            _Port.DiscardInBuffer();
            _Port.DiscardOutBuffer();
        }

        public String ReadLine()
        {
            lock (_Lock)
            {
                return _Port.ReadLine();
            }
        }

        public void WriteLine(string line)
        {
            SendLine(line);
        }

        public void SendLine(string line)
        {
            lock (_Lock)
            {
                _Port.WriteLine(line);
            }
        }

        /// <summary>
        /// Holds the lock across the write and the read, so the returned line is the reply to this
        /// command and cannot be taken by another thread's ReadLine.
        /// </summary>
        public string SendLineGetLine(string line)
        {
            lock (_Lock)
            {
                _Port.WriteLine(line);
                return _Port.ReadLine();
            }
        }

        /// <summary>
        /// Rejects null or empty arrays and ranges that run past the end before taking the lock.
        /// </summary>
        public void WriteBytes(byte[] data, int offset, int count)
        {
            if (data == null || data.Length == 0)
                throw new ArgumentNullException("data", "cannot be null");
            if (data.Length == 0)
                throw new ArgumentException("must have length greater than 0", "data");
            if (offset + count > data.Length)
                throw new ArgumentException("end index of the write is past the end of the data array");

            lock (_Lock)
            {
                _Port.Write(data, offset, count);
            }
        }

        public void WriteBytes(byte[] data)
        {
            if (data == null || data.Length == 0)
                throw new ArgumentNullException("data", "cannot be null");
            if (data.Length == 0)
                throw new ArgumentException("must have length greater than 0", "data");

            lock (_Lock)
            {
                _Port.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than requested; any shortfall becomes
        /// TimeoutException, so a normal return means the whole range was filled.
        /// </summary>
        public void ReadBytes(byte[] data, int offset, int count)
        {
            if (data == null || data.Length == 0)
                throw new ArgumentNullException("data", "cannot be null");
            if (data.Length == 0)
                throw new ArgumentException("must have length greater than 0", "data");
            if (offset + count > data.Length)
                throw new ArgumentException("end index of the read is past the end of the data array");

            lock (_Lock)
            {
                if (_Port.Read(data, offset, count) != count)
                    throw new TimeoutException();
            }
        }

        public void ReadBytes(byte[] data)
        {
            if (data == null || data.Length == 0)
                throw new ArgumentNullException("data", "cannot be null");
            if (data.Length == 0)
                throw new ArgumentException("must have length greater than 0", "data");

            lock (_Lock)
            {
                if (_Port.Read(data, 0, data.Length) != data.Length)
                    throw new TimeoutException();
            }
        }
        public int ReadByte()
        {
            return _Port.ReadByte();
        }

        /// <summary>
        /// The DLL reports the length in a single byte, and only that many bytes of the 256-byte
        /// buffer are decoded as ASCII.
        /// </summary>
        public string GetProductString()
        {
            var maxLength = 256;
            var buffer = new byte[maxLength];
            var length = new byte[1];

            HandleReturn(CP210x_GetDeviceProductString(this._Handle, buffer, length, true));

            return System.Text.Encoding.ASCII.GetString(buffer, 0, length[0]);
        }

        /// <summary>
        /// Returned already open, with 500 ms timeouts and carriage return as the terminator that
        /// ReadLine, SendLine and SendLineGetLine use.
        /// </summary>
        private static SerialPort NewPort(string port)
        {
            var retVal = new SerialPort(port)
            {
                BaudRate = 115200,
                StopBits = StopBits.One,
                Parity = Parity.None,
                DataBits = 8,
                WriteTimeout = 500,
                ReadTimeout = 500,
                NewLine = "\r"
            };
            retVal.Open();
            return retVal;
        }

        /// <summary>
        /// Reaches the OS file handle through SerialPort's private internalSerialStream and _handle
        /// fields, so it depends on those private field names in the runtime's SerialPort.
        /// </summary>
        private static IntPtr GetHandle(SerialPort port)
        {
            object serialStream = typeof(SerialPort).GetField("internalSerialStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(port);
            return ((SafeFileHandle)serialStream.GetType().GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(serialStream)).DangerousGetHandle();
        }

        public static Int32 GetCount()
        {
            Int32 retVal = 0;
            CP210x_GetNumDevices(ref retVal);
            return retVal;
        }

        /// <summary>
        /// Lists ports matching the USB ID 10C4:EA60 and builds an instance for each; any port
        /// whose constructor throws is left out without a report.
        /// </summary>
        public static List<CP210x> GetAll()
        {
            var retVal = new List<CP210x>();

            var ports = UsbSerialPorts.Find(new UsbID("10C4", "EA60"));
            foreach (var p in ports) 
            {
                try
                {
                    retVal.Add(new CP210x(p));
                }
                catch { }
            }

            return retVal;
        }

        /// <summary>
        /// For every device the DLL enumerates, opens it by index, runs the same latch sequence as
        /// BlueNrgBootloader.Program, and closes it. Any failing DLL call closes that device, throws
        /// and ends the loop.
        /// </summary>
        public static void ToggleAll()
        {
            Int32 num = 0;
            HandleReturn(CP210x_GetNumDevices(ref num));
            for (int i = 0; i < num; i++)
            {
                IntPtr h = IntPtr.Zero;
                HandleReturn(CP210x_Open(i, ref h));
                // This instance exists only to call WriteLatch; the finally closes h directly, and
                // dev is never disposed.
                CP210x dev = new CP210x(h);

                try
                {
                    dev.WriteLatch(0x0003, 0x0002);
                    System.Threading.Thread.Sleep(100);
                    dev.WriteLatch(0x0003, 0x0003);
                    System.Threading.Thread.Sleep(100);
                    dev.WriteLatch(0x0003, 0x0001);
                    System.Threading.Thread.Sleep(100);
                    dev.WriteLatch(0x0003, 0x0003);
                    System.Threading.Thread.Sleep(100);
                    dev.WriteLatch(0x0003, 0x0002);
                }
                finally
                {
                    CP210x_Close(h);
                }
            }
        }

        /// <summary>
        /// Status 0 means success; any other value becomes CP210xException.
        /// </summary>
        private static void HandleReturn(int status)
        {
            if (status != 0)
                throw new CP210xException(status);
        }

        #region IDisposable Support
        /// <summary>
        /// Makes the cleanup in Dispose run only once.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // A handle taken from a port belongs to that port, so the port is disposed; a
                    // handle from CP210x_Open is closed here.
                    if (_PortName != null)
                        Close();
                    else
                        CP210x_Close(this._Handle);
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
