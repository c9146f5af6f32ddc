using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Line for Intel Hex file format
/// </summary>
/// <remarks>
/// <para>Line should be following format:</para>
/// <c>:BBAAAATTHHHHHH...HHCC</c>
/// <para><c>BB</c> is the number of bytes (0-200)</para>
/// <para><c>AAAA</c> is the address (or lower 16 bits of the 32 bit address if Extended Linear Address Record)</para>
/// <para><c>TT</c> is the record type (00 - Data, 01 - End of File, 02 - Extended Segment Address, 04 - Extended Linear Address, 05 - Start Linear Address)</para>
/// <para><c>HH</c> is the data</para>
/// <para><c>CC</c> is the checksum</para>
/// </remarks>
namespace PrivoNex.Update
{
    /// <summary>
    /// One Intel hex record, parsed from text or built from an address and bytes; Combine merges a
    /// following contiguous data record into this one, and the Get methods write it back out with a
    /// fresh checksum.
    /// </summary>
    public class HexLine2
    {
        /// <summary>
        /// Maximum amount of bytes of code in a record
        /// </summary>
        private const byte CODEMAX = 200;

        /// <summary>
        /// Backing field for <see cref="Address"/>
        /// </summary>
        private UInt32 _Address;

        /// <summary>
        /// Backing field for <see cref="Code"/>
        /// </summary>
        private List<byte> _Code;

        /// <summary>
        /// Backing field for <see cref="Type"/>
        /// </summary>
        private RecordType _Type;

        /// <summary>
        /// Backing field for <see cref="Raw"/>
        /// </summary>
        private string _Raw;

        /// <summary>
        /// The address of the code
        /// </summary>
        public UInt32 Address { get { return _Address; } }

        /// <summary>
        /// The code in the record
        /// </summary>
        public byte[] Code { get { return _Code.ToArray(); } }

        /// <summary>
        /// The size of the record data
        /// </summary>
        public int Size { get { return _Code.Count(); } }

        /// <summary>
        /// The record type
        /// </summary>
        public RecordType Type { get { return _Type; } }

        /// <summary>
        /// The Raw string
        /// </summary>
        public string Raw { get { return _Raw; } }

        /// <summary>
        /// Creates a <see cref="HexLine2"/> from a string
        /// </summary>
        /// <param name="line">A string to create the </param>
        /// <exception cref="ArgumentException">Thrown if line is not a valid </exception>
        public HexLine2(string line)
        {
            _Raw = line;
            // An empty string throws IndexOutOfRangeException here rather than ArgumentException.
            if (!line[0].Equals(':')) throw new ArgumentException("Line not valid (missing : at start)");
            line = line.Substring(1);
            // Ten hex digits is the minimum record: count, two address bytes, type and checksum,
            // with no data.
            if (line.Count() < 10) throw new ArgumentException("Line not valid (too short)");
            if (line.Count() % 2 == 1) throw new ArgumentException("Line not valid (odd number of numbers)");

            List<byte> data = new List<byte>();
            // Each pair of characters becomes one byte, high digit first, so ":0A" style pairs
            // such as "1F" give 0x1F.
            for (int i = 0; i < (line.Length >> 1); i++)
            {
                data.Add((byte)((GetHexVal(line[i << 1]) << 4) + (GetHexVal(line[(i << 1) + 1]))));
            }

            // Only the 16-bit address field is read here; any upper bits arrive later through
            // Combine with an extended address record.
            _Address = 0;
            _Address |= (UInt32)data[1] << 8;
            _Address |= ((UInt32)data[2] & 0b11111111);
            _Type = (RecordType)(data[3]);
            _Code = new List<byte>();

            // The byte sum wraps modulo 256 as it accumulates, which is what the two's complement
            // checksum expects.
            byte sum = data[0];
            sum += data[1];
            sum += data[2];
            sum += data[3];
            // Everything between the type byte and the last byte is taken as data; the count byte
            // is never compared with this length.
            for (int j = 4; j < data.Count() - 1; j++)
            {
                _Code.Add(data[j]);
                sum += data[j];
            }

            // Two's complement of the sum: for a sum of 0x37 the checksum is 0xC9, so all bytes
            // including it add to zero.
            sum = (byte)(~sum + 1);
            if (!(sum == data.Last())) throw new ArgumentException("Line not valid (checksum incorrect)");
        }

        /// <summary>
        /// Creates a <see cref="HexLine2"/> using an address and some code
        /// </summary>
        /// <param name="address"></param>
        /// <param name="code"></param>
        public HexLine2(UInt32 address, byte[] code)
        {
            // Built records are always data records; no raw text is kept, so Raw stays null.
            _Address = address;
            _Code = new List<byte>(code);
            _Type = RecordType.Data;
        }

        /// <summary>
        /// Combines two HexRecords if compatible
        /// <para>Combines the other record and this record. The combined record returned by this function will place the shorter record and place it at the start of a combined record</para>
        /// </summary>
        /// <param name="other">The record to combine with the current HexRecord</param>
        /// <param name="codeMax">The maximum allowed data length</param>
        /// <returns>True if the two can be combined, false otherwise</returns>
        /// <remarks>
        /// <para>Will not combine Extended Segment/Linear Addresses, Start Linear Address, End or non-contiguous records</para>
        /// </remarks>
        public bool Combine(HexLine2 other, byte codeMax = CODEMAX)
        {
            switch (other.Type)
            {
                case RecordType.Data:
                    // Only a record lying after this one can be appended, so a record that
                    // precedes it in the file is never merged backwards.
                    if (_Address < other.Address) // Checks that the new data starts after the old data
                    {
                        if (_Address + _Code.Count() == other.Address) // Checks that there is no gap between the records
                        {
                            // A codeMax of zero disables merging altogether.
                            if (codeMax != 0 && Size + other.Size <= codeMax) // Checks that the new size would be reasonable
                            {
                                _Code.AddRange(other.Code); // Combines the records
                                return true;
                            }
                        }
                    }
                    return false;
                case RecordType.End:
                    return false;
                case RecordType.ExtLinAddr:
                    // The two data bytes become bits 31 to 16; they are ORed in, so any upper bits
                    // already present are kept rather than replaced.
                    UInt32 addr1 = 0;
                    byte[] data1 = other.Code;
                    addr1 = (UInt32)data1[0] << 24;
                    addr1 |= ((UInt32)data1[1] << 16);
                    _Address |= addr1; // Adds offset, assumes that the combined line needs this offset as it is the longer line
                    // Record itself is handled when the validity is checked, so no need to change the data
                    // Should also have everything else bar 0101 as its 32bit so doesnt overlap with 1616
                    return true;
                case RecordType.ExtSegAddr:
                    // The segment value is multiplied by 16, so 0x1000 adds 0x10000 to the address.
                    UInt32 addr = 0;
                    byte[] data = other.Code;
                    addr = (UInt32)data[0] << 8;
                    addr |= ((UInt32)data[1]);
                    addr <<= 4;
                    _Address += addr;
                    return true;
                    // Record itself is handled when the validity is checked, so no need to change the data
                case RecordType.StartAddr:
                    return false; // Useless in this case
                default:
                    return false;
            }
        }

        /// <summary>
        /// Finds the checksum for a set of data
        /// </summary>
        /// <param name="data">The data to calculate the checksum for</param>
        /// <returns>Checksum byte</returns>
        public static byte CalculateChecksum(byte[] data)
        {
            // Same two's complement sum as the constructor check; an empty array gives 0.
            byte sum = 0;
            foreach (var b in data)
            {
                sum += b;
            }
            sum = (byte)(~sum + 1);
            return sum;
        }

        /// <summary>
        /// Record types, defined in <see href="https://developer.mbed.org/handbook/Intel-Hex-Format">https://developer.mbed.org/handbook/Intel-Hex-Format</see>
        /// </summary>
        public enum RecordType : byte
        {
            Data = 0x00,
            End = 0x01,
            ExtSegAddr = 0x02,
            ExtLinAddr = 0x04,
            StartAddr = 0x05
        };

        /// <summary>
        /// Extended Segment Address record
        /// </summary>
        /// <returns>Hex line</returns>
        /// <remarks>In theory we should use this record type to write the start address to the obvavia after the data records in the hex file</remarks>
        public string GetExtendedSegmentAddress()
        {
            List<byte> l = new List<byte>();
            // Despite the method name, this builds a type 04 extended linear address record from
            // the upper 16 bits of Address.
            l.Add(0x02); // 2 bytes
            l.Add(0x00); // At 0x0000
            l.Add(0x00);
            l.Add(0x04); // Ext Linear Address record
            l.Add((byte)(Address >> 24)); // Data is top half of Address
            l.Add((byte)(Address >> 16));
            l.Add(CalculateChecksum(l.ToArray())); // Checksum

            return ":" + (l.ToArray()).ToHexString();
        }

        /// <summary>
        /// Returns the data record
        /// </summary>
        /// <returns></returns>
        public string GetDataLine()
        {
            List<byte> l = new List<byte>();
            // The count is cast to a byte, so more than 255 data bytes would wrap; merges are
            // capped by codeMax to stay below that.
            l.Add((byte)(Code.Length));
            // Only the low 16 bits of Address go in the record; the upper bits need the record
            // from GetExtendedSegmentAddress written first.
            l.Add((byte)(Address >> 8));
            l.Add((byte)Address);
            l.Add(0x00);
            l.AddRange(Code);
            l.Add(CalculateChecksum(l.ToArray()));

            return ":" + (l.ToArray()).ToHexString();
        }

        /// <summary>
        /// Gets the integer value of a hex char
        /// </summary>
        /// <param name="hex">The hex character</param>
        /// <returns>Integer value of hex character</returns>
        private static int GetHexVal(char hex)
        {
            int val = (int)char.ToUpperInvariant(hex);
            // Digits map from 48 and letters, upper-cased first, from 55; other characters give
            // wrong values without an error.
            return val - (val < 58 ? 48 : 55);
        }
    }
}
