using System;
using System.Collections.Generic;
using System.IO;

namespace PrivoNex.Update
{
    /// <summary>
    /// An Intel hex image as data records with full addresses: extended linear address records
    /// are applied to the data after them, and contiguous data records are joined up to the given
    /// size.
    /// </summary>
    public class HexFile2
    {
        public List<HexLine2> Lines { get; } = new List<HexLine2>();

        public HexFile2(Stream stream, byte size)
        {
            HexLine2 address = null;
            HexLine2 current = null;

            using (StreamReader reader = new StreamReader(stream))
            {
                string text;
                while ((text = reader.ReadLine()) != null)
                {
                    text = text.Trim();
                    if (text.Length == 0)
                        continue;

                    HexLine2 record = new HexLine2(text);
                    switch (record.Type)
                    {
                        case HexLine2.RecordType.ExtLinAddr:
                            address = record;
                            break;
                        case HexLine2.RecordType.Data:
                            if (address != null)
                                record.Combine(address);
                            if (current == null || !current.Combine(record, size))
                            {
                                current = record;
                                Lines.Add(current);
                            }
                            break;
                    }
                }
            }
        }
    }
}
