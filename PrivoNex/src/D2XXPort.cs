/*FT232 Library
 * Code for interfacing with the FT232R USB Chip
 * REQUIRES FTD2XX_NET.DLL WITH THIS FILE
 * NOTES:
 * ->Supports multiple ports and reading all available ports
 * ->Available and Last ports
 */
using System;
using System.Text;

namespace PrivoNex
{

    /// <summary>
    /// Interacts with the FTDI device in the virtual serial port mode
    /// </summary>
    public class D2XXPort : IDisposable, Update.IUpdatePort
    {

        /// <summary>
        /// FTDI handle owned by this port; Close releases it unless DoNotClose is set.
        /// </summary>
        private FTD2XX_NET.FTDI _Device;              // The device

        /*-----------------*/
        /*  Port Settings  */
        /*-----------------*/

        private int _BaudRate;                         // Port Baud Rate
        private Parity _Parity;                        // Parity Mode
        private StopBits _StopBits;                    // Stop Bits Mode
        private char _NewLine;                         // Char that represents end of a line

        private string _PortName = null;               // port Name
        private string _Desc = null;                   // Description
        private string _SerialNumber = null;           // Serial Number

        private int _ReadTimeout;                      // Read timeout
        private int _WriteTimeout;                     // Write timeout

        /// <summary>
        /// Cached value; the Latency getter refreshes it from the device before returning.
        /// </summary>
        private byte _Latency;                          // FT232 Data Latency, 2ms is minimum value

        private object _Lock;               // Thread Lock

        /// <summary>
        /// Number of bits of parity or which parity type to use
        /// </summary>
        public Parity Parity { get { return _Parity; } set { _Parity = value; SendDataCharacteristics(); } }
        /// <summary>
        /// Number of stop bits
        /// </summary>
        public StopBits StopBits { get { return _StopBits; } set { _StopBits = value; SendDataCharacteristics(); } }

        /// <summary>
        /// Read timeout in ms
        /// </summary>
        public int ReadTimeout { get { return _ReadTimeout; } set { _ReadTimeout = value; SendTimeouts(); } }

        /// <summary>
        /// Write timeout in ms
        /// </summary>
        public int WriteTimeout { get { return _WriteTimeout; } set { _WriteTimeout = value; SendTimeouts(); } }

        /// <summary>
        /// Change the current baud rate, default to 115200
        /// </summary>
        public int BaudRate
        {
            get { return _BaudRate; }
            set
            {
                lock (_Lock)
                {
                    // Zero or negative rates are ignored without error and the previous rate stays
                    // in place.
                    if (value > 0)
                    {
                        _BaudRate = value;
                        SendBaudRate();
                    }
                }
            }
        }

        /// <summary>
        /// The end of line character, default to '\r'
        /// </summary>
        public char NewLine { get => _NewLine; set => _NewLine = value; }

        /// <summary>
        /// Returns if the port/device is open
        /// </summary>
        public bool IsOpen
        {
            get
            {
                if (_Device == null) return false;
                else return _Device.IsOpen;
            }
        }

        /// <summary>
        /// Port name, cannot be altered
        /// </summary>
        public string PortName{get{return _PortName;}}

        /// <summary>
        /// Device description, cannot be altered
        /// </summary>
        public string Description { get { return _Desc; } }

        /// <summary>
        /// Serial Number, cannot be altered
        /// </summary>
        public string SerialNumber { get { return _SerialNumber; } }

        /// <summary>
        /// Sets and gets the FT232 latency(how fast the FTDI device loads)
        /// Minimum is 2
        /// </summary>
        public byte Latency
        {
            get
            {
                GetLatency();
                return _Latency;
            }
            set
            {
                // Values below 2 are ignored without error, so the previous latency stays in
                // effect.
                if (value >= 2)
                {
                    _Latency = value;
                    SendLatency();
                }
            }
        }

        private void PrintEvent(string sent, string received)
        {
            if (Print != null) Print(this, new PrintEventArgs(sent, received));
        }

        /// <summary>
        /// Raised while the port lock is held, so a handler that blocks also blocks every other
        /// read and write on this port.
        /// </summary>
        public event EventHandler<PrintEventArgs> Print;
        /// <summary>
        /// Do not allow the close method to close the FT232
        /// </summary>
        public bool DoNotClose { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public D2XXPort()
        {
            _Device = new FTD2XX_NET.FTDI();
            // Settings are only stored here; the device is not open yet, so they reach the
            // hardware in OpenByIndex or OpenByLocation.
            DefaultSettings();
            _Lock = new object();
            DoNotClose = false;
        }

        /*-------------*/
        /*|FTDI CALLS|*/
        /// <summary>
        /// Default port settings
        /// </summary>
        private void DefaultSettings()
        {
            _BaudRate = 115200;
            _Parity = Parity.None;
            _StopBits = StopBits.One;
            _NewLine = '\r';
            _ReadTimeout = 600;
            _WriteTimeout = 250;
        }

        /// <summary>
        /// Send data characteristics, false if unable to set
        /// </summary>
        /// <returns></returns>
        private bool SendDataCharacteristics()
        {
            if (_Device != null && _Device.IsOpen)
            {
                // Data width is fixed at 8 bits; the enum values are cast straight to the byte
                // codes the driver expects.
                var status = _Device.SetDataCharacteristics(8, (Byte)_StopBits, (Byte)_Parity);
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
                else return true;
            }
            else return false;
        }

        /// <summary>
        /// Send the read and write timeout, false if unable to set
        /// </summary>
        /// <returns></returns>
        private bool SendTimeouts()
        {
            if (_Device != null && _Device.IsOpen)
            {
                // Negative timeouts wrap to very large unsigned values in this cast.
                var status = _Device.SetTimeouts((uint)_ReadTimeout, (uint)_WriteTimeout);

                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
                else return true;
            }
            else return false;
        }

        /// <summary>
        /// Send the baud rate, false if unable to set
        /// </summary>
        /// <returns></returns>
        private bool SendBaudRate()
        {
            if (_Device != null && _Device.IsOpen)
            {
                var status = _Device.SetBaudRate((UInt32)_BaudRate);
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
                else return true;
            }
            else return false;
        }

        /// <summary>
        /// Get the data latency, false if unable to read
        /// </summary>
        /// <returns></returns>
        private bool GetLatency()
        {
            if (_Device != null && _Device.IsOpen)
            {
                // On failure the cached latency keeps its previous value and the getter returns
                // that.
                var status = _Device.GetLatency(ref _Latency);
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
                else return true;
            }
            else return false;
        }

        /// <summary>
        /// Send the data latency, false if unable to send
        /// </summary>
        /// <returns></returns>
        private bool SendLatency()
        {
            if (_Device != null && _Device.IsOpen)
            {
                var status = _Device.SetLatency(_Latency);
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) return false;
                else return true;
            }
            else return false;
        }

        /// <summary>
        /// Internal write bytes
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        private void InternalWriteBytes(byte[] data, int offset, int count)
        {
            if (_Device != null && _Device.IsOpen)
            {
                // Offset and count are not checked against the array length; an out-of-range
                // request throws IndexOutOfRangeException from the copy below.
                if (data == null) throw new ArgumentNullException("Cannot send null");

                UInt32 numBytesWritten = 0;

                //Copy the requested range into a new array
                byte[] byteArr = new byte[count];

                for (int i = 0; i < count; i++)
                    byteArr[i] = data[i + offset];

                //Write the bytes
                var status = _Device.Write(byteArr, count, ref numBytesWritten);
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK || count != numBytesWritten)
                {
                    // A short or failed write is reported as TimeoutException so the connection
                    // layer counts it like a timeout.
                    throw new TimeoutException("Failed to send line FTDI error: " + (byte)status+" "+count+"!="+numBytesWritten);
                }
            }
            else throw new System.IO.IOException("Port is not open");
        }

        /// <summary>
        /// Internal read byte
        /// </summary>
        /// <returns></returns>
        private byte InternalReadByte()
        {
            if (_Device != null && _Device.IsOpen)
            {
                UInt32 numBytesRead = 0;
                byte[] byteArr = new byte[1];
                var status = _Device.Read(byteArr, 1, ref numBytesRead);
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK || numBytesRead != 1)
                {
                    throw new TimeoutException("Failed to receive byte FTDI error: " + (byte)status+" 1 !="+numBytesRead);
                }
                return byteArr[0];

            }
            else throw new System.IO.IOException("Port is not open");
        }

        /// <summary>
        /// Internal write line
        /// </summary>
        /// <param name="line"></param>
        private void InternalWriteLine(string line)
        {
            if (_Device != null && _Device.IsOpen)
            {
                if (line == null) throw new ArgumentNullException("Cannot send null");

                // The terminator is appended here, so callers pass the line without it; the length
                // check below includes it.
                line += _NewLine.ToString();
                UInt32 numBytesWritten = 0;
                //Write the line
                var status = _Device.Write(line, line.Length, ref numBytesWritten);
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK || line.Length != numBytesWritten)
                {
                    // A partial write or driver error is reported as TimeoutException, so callers
                    // treat it like a timeout.
                    throw new TimeoutException("Failed to send line FTDI error: " + (byte)status);
                }
            }
            else throw new System.IO.IOException("Port is not open");
           
        }

        /// <summary>
        /// Internal read line
        /// Returns on \r
        /// </summary>
        /// <returns></returns>
        private string InternalReadLine()
        {
            if (_Device != null && _Device.IsOpen)
            {
                StringBuilder ret = new StringBuilder();

                //Keep reading bytes until the newline char
                while (true)
                {
                    //Read byte
                    UInt32 numBytesRead = 0;
                    byte[] byteArr = new byte[1];
                    // Reads one byte at a time, so each byte may wait up to ReadTimeout; any stall
                    // throws and discards the partial line.
                    var status = _Device.Read(byteArr, 1, ref numBytesRead);
                    if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK || numBytesRead != 1)
                    {
                        throw new TimeoutException("Failed to receive line FTDI error: " + (byte)status);
                    }
                    //Convert to string
                    string ch = System.Text.Encoding.ASCII.GetString(byteArr);
                    // The terminator is consumed but not included in the returned string; a reply
                    // of only the terminator returns an empty string.
                    if (ch.Equals(_NewLine.ToString())) break;
                    ret.Append(ch);

                }
                return ret.ToString();
            }
            throw new System.IO.IOException("Port is not open");
        }


        /*-----------------*/
        /* Setting Methods */
        /*-----------------*/

        /// <summary>
        /// Read the port name of the device
        /// </summary>
        private void ReadPortname()
        {
            if (_Device == null) return;

            string device_name;
            if (_Device.GetCOMPort(out device_name) == FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                _PortName = device_name;
            }
        }

        /*-------------------*/
        /* Connection Manage */
        /*-------------------*/

        /// <summary>
        /// Open Port by index, can throw exception
        /// </summary>
        /// <param name="index">Index</param>
        public void OpenByIndex(uint index)
        {
            // Note that this open does not apply latency; only data characteristics, timeouts and
            // baud rate are sent below.
            var status = _Device.OpenByIndex(index);
            if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                //If the device fails think it is open, try to reset it
                var status2 = _Device.CyclePort();
                if (status2 != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Failed to open device (index) FTDI error: " + (byte)status);
                //Try to open again
                status = _Device.OpenByIndex(index);
                //Check the FTDI status
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Failed to open device (index) FTDI error: " + (byte)status);
            }

            // The results of these sends are ignored, so a failed setting does not stop the open.
            SendDataCharacteristics();
            SendTimeouts();
            SendBaudRate();
            
            //Read device description and port name
            ReadPortname();
            ReadDescription();
            ReadSerialNumber();
        }

        /// <summary>
        /// Open Port by Location, can throw exception
        /// </summary>
        /// <param name="location">Location</param>
        public void OpenByLocation(uint location)
        {
            var status = _Device.OpenByLocation(location);
            if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Failed to open device (location) FTDI error: " + (byte)status);
            SendDataCharacteristics();
            SendTimeouts();
            SendBaudRate();
            
            //Read device description and port name
            ReadPortname();
            ReadDescription();
            ReadSerialNumber();
        }

        public void WriteDescription(string description)
        {
            FTD2XX_NET.FTDI.FT_XSERIES_EEPROM_STRUCTURE ee_data = new FTD2XX_NET.FTDI.FT_XSERIES_EEPROM_STRUCTURE();
            var status = _Device.ReadXSeriesEEPROM(ee_data);
            if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Cannot read EEPROM FTDI error: " + (byte)status);
            ee_data.Description = description;
            status = _Device.WriteXSeriesEEPROM(ee_data);
            if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Cannot write EEPROM FTDI error: " + (byte)status);
        }
    
        /// <summary>
        /// Close the port
        /// </summary>
        public void Close()
        {
            // Also makes Dispose a no-op while set, leaving the device open.
            if (DoNotClose) return;
            if (_Device != null && _Device.IsOpen)
            {
                var status = _Device.Close();
                // Closing an already closed device is skipped and does not throw.
                if (status != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Failed to close device (location) FTDI error: " + (byte)status);
            }
        }

        /// <summary>
        /// Close port
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Cycle the port
        /// </summary>
        public void CyclePort()
        {
            if (_Device != null && _Device.IsOpen) _Device.CyclePort();
        }

        /// <summary>
        /// Discard all data in buffer
        /// </summary>
        public void DiscardBuffers()
        {
            // Unlike ClearBuffers this does not check _Device for null.
            _Device.Purge(FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_RX | FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_TX);
        }

        /// <summary>
        /// Changes baudrate
        /// </summary>
        /// <param name="newBaud">New baud</param>
        public void ChangeBaudRate(int newBaud)
        {
            BaudRate = newBaud;
        }
        public bool TryOpen()
        {
            return IsOpen;
        }
        /// <summary>
        /// Writes entire line to device
        /// </summary>
        /// <param name="line">Line to write</param>
        public void WriteLine(string line)
        {
            lock (_Lock)
            {
                InternalWriteLine(line);
                if (Print != null) Print(this, new PrintEventArgs(line, null));
            }
        }

        /// <summary>
        /// Reads entire line from device using the NewLine char as deliminator
        /// </summary>
        /// <returns>string of the line received</returns>
        public string ReadLine()
        {
            lock (_Lock)
            {
                string ret = InternalReadLine();
                if (Print != null) Print(this, new PrintEventArgs(null, ret));
                return ret;
            }
        }

        /// <summary>
        /// Send line and get response
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public string WriteReadLine(string line)
        {
            lock (_Lock)
            {

                InternalWriteLine(line);
                string ret = InternalReadLine();
                if (Print != null) Print(this, new PrintEventArgs(line, ret));
                return ret;
            }
        }

        /// <summary>
        /// Write bytes to port
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void Write(byte[] data, int offset, int count)
        {
            lock (_Lock)
            {

                InternalWriteBytes(data, offset, count);
            }
        }

        /// <summary>
        /// Read byte from port
        /// </summary>
        /// <returns></returns>
        public int ReadByte()
        {
            lock (_Lock)
            {

                return InternalReadByte();
            }
        }

        /// <summary>
        /// Send line and return converted result of type T
        /// </summary>
        public T SendLineGet<T>(string line) where T : IConvertible
        {
            var type = typeof(T);
            if (type.Equals((typeof(Boolean))))
            {
                // Bool replies must be numeric text: "0" gives false, any other number gives true,
                // and non-numeric text throws FormatException.
                return (T)Convert.ChangeType(Convert.ToUInt16(WriteReadLine(line)) != 0, typeof(T));
            }
            if (type.Equals((typeof(String))))
            {
                return (T)Convert.ChangeType(WriteReadLine(line), typeof(T));
            }
            // A fixed en-US culture makes "1.5" parse the same regardless of the machine's locale.
            return (T)Convert.ChangeType(WriteReadLine(line), typeof(T), new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>
        /// Read the description of the device
        /// </summary>
        public void ReadDescription()
        {
            if (_Device == null) return;
            string description;
            FTD2XX_NET.FTDI.FT_STATUS status = _Device.GetDescription(out description);
            if (status == FTD2XX_NET.FTDI.FT_STATUS.FT_OK) _Desc = description;
        }

        public void ReadXSeriesDesc()
        {
            FTD2XX_NET.FTDI.FT_XSERIES_EEPROM_STRUCTURE ee_data = new FTD2XX_NET.FTDI.FT_XSERIES_EEPROM_STRUCTURE();
            var status = _Device.ReadXSeriesEEPROM(ee_data);
            if (status == FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                String desc = ee_data.Description;

                // EEPROM strings can carry NUL padding, which is stripped before storing.
                desc = desc.Replace("\0", "");
                _Desc = desc;
            }
        }

        /// <summary>
        /// Read the serial number of the device
        /// </summary>
        public void ReadSerialNumber()
        {
            if (_Device == null) return;
            string serial;
            FTD2XX_NET.FTDI.FT_STATUS status = _Device.GetSerialNumber(out serial);
            if (status == FTD2XX_NET.FTDI.FT_STATUS.FT_OK) _SerialNumber = serial;
        }

        /// <summary>
        /// Clear the port buffers
        /// </summary>
        public void ClearBuffers()
        {
            if (_Device == null) return;
            _Device.Purge(FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_RX | FTD2XX_NET.FTDI.FT_PURGE.FT_PURGE_TX);
        }

        /// <summary>
        /// Check to see if the FTDI DLL is there
        /// </summary>
        /// <returns></returns>
        public static bool FTDIPresent()
        {
            IntPtr ptrDll = LoadLibrary(@"FTD2XX.DLL");
            try
            {
                // True only when the driver DLL can be loaded; FreeLibrary in finally releases the
                // reference even on early return.
                if (ptrDll == IntPtr.Zero)
                    return false;
                return true;
            }
            finally
            {
                FreeLibrary(ptrDll);
            }
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private extern static IntPtr LoadLibrary(String dllToLoad);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private extern static bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Writes the description and flags of every FTDI device to the debug output
        /// </summary>
        public static void DevList()
        {
            var device = new FTD2XX_NET.FTDI();

            //Get device count
            uint device_count = 0;
            if (device.GetNumberOfDevices(ref device_count) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Cannot get device count");

            //Get device list
            var ft_list = new FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[device_count];
            // The status is ignored here, so a failed list read prints default entries.
            device.GetDeviceList(ft_list);
            foreach (var node in ft_list)
            {
                System.Diagnostics.Debug.WriteLine("Device: " + node.Description + " ID: " + node.Flags);
            }
        }

        /// <summary>
        /// Gets a list of available ports
        /// </summary>
        /// <param name="descriptionCheck">Function to check if the description of the port is ok</param>
        /// <returns></returns>
        public static System.Collections.Generic.List<D2XXPort> GetAvailablePorts(Func<string, bool> descriptionCheck)
        {
            var ports = new System.Collections.Generic.List<D2XXPort>();
            var device = new FTD2XX_NET.FTDI();

            //Get device count
            uint device_count = 0;
            if (device.GetNumberOfDevices(ref device_count) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Cannot get device count");

            //Get device list
            var ft_list = new FTD2XX_NET.FTDI.FT_DEVICE_INFO_NODE[device_count];
            if (device.GetDeviceList(ft_list) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Cannot get device list");


            //Attempt Connection
            for (int i = 0; i < ft_list.Length; i++)
            {
                // Bit 0 of the node flags is checked and such devices are skipped.
                if ((ft_list[i].Flags & 0x1) == 0x1)
                {
                    continue;
                }
                // A null check accepts every device; each accepted one is opened, and an open
                // failure closes the ports already opened and throws.
                if (descriptionCheck != null && !descriptionCheck(ft_list[i].Description)) continue;

                var port = new D2XXPort();
                try
                {
                    port.OpenByIndex((uint)i);
                }
                catch
                {
                    ports.ForEach(p => p.Close());
                    throw;
                }
                ports.Add(port);
            }
            return ports;
        }

        /// <summary>
        /// Gets a list of all available ports
        /// </summary>
        /// <returns></returns>
        public static System.Collections.Generic.List<D2XXPort> GetAllPorts()
        {
            // The device listing runs before the DLL check, so GetAllPorts throws there if the
            // driver is missing.
            DevList();

            var ports = new System.Collections.Generic.List<D2XXPort>();
            if (!FTDIPresent()) return ports;
            var device = new FTD2XX_NET.FTDI();

            //Get device count
            uint device_count = 0;
            if (device.GetNumberOfDevices(ref device_count) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Cannot get device count");
            if (device_count == 0) return ports;

            //Attempt Connection
            for (int i = (int)device_count - 1; i >= 0; i--)
            {
                try
                {
                    var port = new D2XXPort();
                    port.OpenByIndex((uint)i);
                    ports.Add(port);
                }
                catch(Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                }

            }
            return ports;
        }

        /// <summary>
        /// Gets the actual number of connected FTDI COM ports,
        /// note that the number of possible ports is determined by
        /// the FTDI driver.
        /// </summary>
        /// <returns></returns>
        public static uint NumberOfPorts()
        {
            var device = new FTD2XX_NET.FTDI();

            //Get device count
            uint device_count = 0;
            if (device.GetNumberOfDevices(ref device_count) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Cannot get device count");
            return device_count;
        }

        /// <summary>
        /// Gets the last port in the FTDI list. This is the default port that
        /// most applications should use. Other enumerated ports may be on the
        /// USB bus, but not the "last" item and will fail anyway.
        /// </summary>
        /// <returns></returns>
        public static D2XXPort LastPort()
        {
            if (!FTDIPresent()) return null;
            var device = new FTD2XX_NET.FTDI();

            //Get device count
            uint device_count = 0;
            if (device.GetNumberOfDevices(ref device_count) != FTD2XX_NET.FTDI.FT_STATUS.FT_OK) throw new System.IO.IOException("Cannot get device count");
            if (device_count == 0) return null;

            var port = new D2XXPort();
            // Opens the highest index; this throws IOException if that device cannot be opened.
            port.OpenByIndex(device_count - 1);
            System.Diagnostics.Debug.WriteLine("Last Device: " + port.Description);
            return port;
        }

    }
}
