/*
 * Flashes a firmware image over a CP210x serial link with a byte-level bootloader protocol in
 * which each command byte is followed by its bitwise complement (0x01 then 0xFE) and every step
 * must be answered with 0x79. Program drives the whole run: it cycles latch bits on the
 * connection, reopens the port, then calls Connect, GlobalErase and one Write per hex-file line,
 * raising ProgressChanged after each. All commands share the WriteReadBytes exchange, and those
 * with slow replies raise the read timeout to 2000 ms and put the earlier values back afterwards.
 */
using PrivoNex.Update;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace Pulsar
{
    public class BlueNrgBootloader
    {
        private CP210x _Connection;
        private double _Progress;

        /// <summary>
        /// Reply byte that every step treats as success; any other value counts as a refusal.
        /// </summary>
        private const byte BTLE_ACK = 0x79;

        public BlueNrgBootloader(CP210x connection)
        {
            _Connection = connection;
        }

        public double Progress
        {
            get { return _Progress; }
        }

        public event EventHandler<PrivoNex.Update.ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Returns false if Connect, GlobalErase or a block write is not acknowledged. A reply that
        /// does not arrive in time throws from ReadBytes instead of returning false.
        /// </summary>
        public bool Program(HexFile2 file)
        {
            var retVal = false;

            _Connection.Close();
            _Connection.Open();

            // Drives the two low latch bits (mask 0x0003) through the values 2, 3, 1, 3, 2 with
            // 100 ms between steps.
            _Connection.WriteLatch(0x0003, 0x0002);
            System.Threading.Thread.Sleep(100);
            _Connection.WriteLatch(0x0003, 0x0003);
            System.Threading.Thread.Sleep(100);
            _Connection.WriteLatch(0x0003, 0x0001);
            System.Threading.Thread.Sleep(100);
            _Connection.WriteLatch(0x0003, 0x0003);
            System.Threading.Thread.Sleep(100);
            _Connection.WriteLatch(0x0003, 0x0002);

            _Progress = 0;

            // Reopening after the latch sequence gives Connect a freshly opened port and handle.
            _Connection.Close();
            _Connection.Open();

            if (Connect())
            {

                if (GlobalErase())
                {
                    // Progress is lines written over total lines: with 200 lines, 50 writes give
                    // 0.25. An empty file skips the loop, leaves Progress at 0 and still returns
                    // true.
                    var total = file.Lines.Count;
                    var count = 0;

                    foreach (var line in file.Lines)
                    {
                        // A block the bootloader does not acknowledge fails the whole flash.
                        if (!Write(line.Address, line.Code))
                            return false;

                        count++;

                        _Progress = (double)count / (double)total;
                        ProgressChanged?.Invoke(this, new PrivoNex.Update.ProgressChangedEventArgs(_Progress));
                    }

                    // Reached only when every block was acknowledged; the latch bits then go to 0
                    // and, 100 ms later, to 2.
                    _Connection.WriteLatch(0x03, 0x00);
                    System.Threading.Thread.Sleep(100);
                    _Connection.WriteLatch(0x03, 0x02);

                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// A single-byte handshake with no complement byte, unlike the other commands.
        /// </summary>
        public bool Connect()
        {
            var data = new byte[] { 0x7F };

            return WriteReadBytes(data, 1)[0] == BTLE_ACK;
        }
        /// <summary>
        /// Reads five bytes: acknowledge, three version bytes, acknowledge. The middle bytes are
        /// packed low byte first, so 01 02 03 gives 0x030201; if either acknowledge is missing the
        /// result is 0.
        /// </summary>
        public uint GetVersion()
        {
            uint ver = 0;
            byte[] buff;

            buff = new byte[]{ 0x01, 0xFE };
            
            var resp = WriteReadBytes(buff, 5);

            if(resp[0] == BTLE_ACK && resp[4] == BTLE_ACK)
            {
                ver |= resp[1];
                ver |= ((uint)resp[2] << 8);
                ver |= ((uint)resp[3] << 16);
            }

            return ver;
        }
        /// <summary>
        /// Reads six bytes framed by acknowledges at positions 0 and 5; byte 1 is skipped and bytes
        /// 2 to 4 are packed low byte first, and the result stays 0 unless both acknowledges
        /// arrive.
        /// </summary>
        public uint GetID()
        {

            uint id = 0;
            byte[] buff;

            buff = new byte[] { 0x02, 0xFD };

            var resp = WriteReadBytes(buff, 6);

            if (resp[0] == BTLE_ACK && resp[5] == BTLE_ACK)
            {
                id |= resp[2];
                id |= ((uint)resp[3] << 8);
                id |= ((uint)resp[4] << 16);
            }
            return id;
        }
        /// <summary>
        /// Two-stage erase: 0x43 must be acknowledged before 0xFF 0x00 is sent, and that second
        /// reply is read with a 2000 ms timeout before the previous timeouts are put back.
        /// </summary>
        public bool GlobalErase()
        {
            var retVal = false;
            var erase = new byte[] { 0x43, 0xBC };
            var sector = new byte[] { 0xFF, 0x00 };

            if (WriteReadBytes(erase, 1)[0] == BTLE_ACK)
            {
                var currWriteTimeout = _Connection.WriteTimeout;
                var currReadTimeout = _Connection.ReadTimeout;

                _Connection.WriteTimeout = currWriteTimeout;
                _Connection.ReadTimeout = 2000;

                var resp = WriteReadBytes(sector, 1);

                _Connection.WriteTimeout = currWriteTimeout;
                _Connection.ReadTimeout = currReadTimeout;

                retVal = resp[0] == BTLE_ACK;
            }


            return retVal;
        }
        /// <summary>
        /// Builds the second stage from count: count 3 sends 0x02 and 3 XOR 4 = 0x07. A count of 0
        /// returns false before anything is sent.
        /// </summary>
        public bool ErasePages(byte count) 
        {
            if (count == 0)
            {
                return false;
            }

            var retVal = false;
            var erase = new byte[] { 0x43, 0xBC };
            var sector = new byte[] { 0xFF, 0x00 };

            sector[0] = (byte)(count - 1);
            sector[1] = (byte)(count ^ (count + 1));


            if (WriteReadBytes(erase, 1)[0] == BTLE_ACK)
            {
                var currWriteTimeout = _Connection.WriteTimeout;
                var currReadTimeout = _Connection.ReadTimeout;

                _Connection.WriteTimeout = currWriteTimeout;
                _Connection.ReadTimeout = 2000;

                var resp = WriteReadBytes(sector, 1);

                _Connection.WriteTimeout = currWriteTimeout;
                _Connection.ReadTimeout = currReadTimeout;

                retVal = resp[0] == BTLE_ACK;
            }
            return retVal;
        }
        /// <summary>
        /// Writes the same two bytes twice and needs 0x79 each time; &amp;&amp; short-circuits, so
        /// the second exchange happens only when the first is acknowledged. Both replies are read
        /// with the 2000 ms timeout.
        /// </summary>
        public bool ReadOutUnprotect() 
        {
            var retVal = false;

            var currWriteTimeout = _Connection.WriteTimeout;
            var currReadTimeout = _Connection.ReadTimeout;

            _Connection.WriteTimeout = currWriteTimeout;
            _Connection.ReadTimeout = 2000;

            var data = new byte[] { 0x92, 0x6D };

            if (WriteReadBytes(data, 1)[0] == BTLE_ACK && WriteReadBytes(data, 1)[0] == BTLE_ACK) 
            {
                retVal = true;
            }

            _Connection.WriteTimeout = currWriteTimeout;
            _Connection.ReadTimeout = currReadTimeout;

            return retVal;
        }
        public bool ReadOutProtect()
        {
            var retVal = false;

            var currWriteTimeout = _Connection.WriteTimeout;
            var currReadTimeout = _Connection.ReadTimeout;

            _Connection.WriteTimeout = currWriteTimeout;
            _Connection.ReadTimeout = 2000;
            
            var data = new byte[] { 0x82, 0x7D };

            if (WriteReadBytes(data, 1)[0] == BTLE_ACK && WriteReadBytes(data, 1)[0] == BTLE_ACK)
            {
                retVal = true;
            }

            _Connection.WriteTimeout = currWriteTimeout;
            _Connection.ReadTimeout = currReadTimeout;

            return retVal;
        }
        /// <summary>
        /// Three exchanges, each needing 0x79 before the next: the command 0x31, then the address
        /// high byte first plus its XOR checksum, then a length byte, the data and the data
        /// checksum. The length byte is data length minus one, so a 16-byte block starts with 0x0F.
        /// </summary>
        public bool Write(uint address, byte[] data)
        {
            var retVal = false;
            byte addrSum, dataSum;
            var command = new List<byte>();
            
            addrSum = CalculateAddressChecksum(address);
            dataSum = CalculateDataChecksum(data);

            var currWriteTimeout = _Connection.WriteTimeout;
            var currReadTimeout = _Connection.ReadTimeout;

            _Connection.WriteTimeout = currWriteTimeout;
            _Connection.ReadTimeout = 2000;

            var write = new byte[] { 0x31, 0xCE };

            if (WriteReadBytes(write, 1)[0] == BTLE_ACK)
            {
                command.Add((byte)((address >> 24) & 0xFF));
                command.Add((byte)((address >> 16) & 0xFF));
                command.Add((byte)((address >> 8) & 0xFF));
                command.Add((byte)((address >> 0) & 0xFF));
                command.Add(addrSum);

                if (WriteReadBytes(command.ToArray(), 1)[0] == BTLE_ACK)
                {
                    command.Clear();
                    command.Add((byte)(data.Length - 1));

                    for (int i = 0; i < data.Length; i++) 
                    {
                        command.Add(data[i]);
                    }

                    command.Add(dataSum);

                    if (WriteReadBytes(command.ToArray(), 1)[0] == BTLE_ACK)
                    {
                        retVal = true;
                    }
                }
            }

            _Connection.WriteTimeout = currWriteTimeout;
            _Connection.ReadTimeout = currReadTimeout;

            return retVal;
        }

        /// <summary>
        /// XOR of the four address bytes: 0x08001000 gives 0x08 ^ 0x00 ^ 0x10 ^ 0x00 = 0x18.
        /// </summary>
        private byte CalculateAddressChecksum(uint value) 
        {
            return (byte)((byte)((byte)((value >> 24) & 0xFF) ^ (byte)((value >> 16) & 0xFF)) ^ (byte)((value >> 8) & 0xFF) ^ (byte)((value >> 0) & 0xFF));
        }
        /// <summary>
        /// Seeds the XOR with the same length-minus-one byte that Write sends first, so the length
        /// byte is covered too: data 0x01 0x02 gives 0x01 ^ 0x01 ^ 0x02 = 0x02.
        /// </summary>
        private byte CalculateDataChecksum(byte[] data) 
        {
            byte checksum = 0;

            checksum = (byte)(data.Length - 1);

            for (uint i = 0; i < data.Length; i++)
            {
                checksum ^= data[i];
            }

            return checksum;
        }
        
        /// <summary>
        /// Writes, waits 10 ms, then reads exactly readCount bytes; CP210x.ReadBytes throws
        /// TimeoutException when fewer arrive, so callers can index every position of the reply
        /// directly.
        /// </summary>
        private byte[] WriteReadBytes(byte[] data, int readCount)
        {
            _Connection.WriteBytes(data, 0, data.Length);
            System.Threading.Thread.Sleep(10);
            var resp = new byte[readCount];
            _Connection.ReadBytes(resp, 0, resp.Length);

            return resp;
        }
    }
}
