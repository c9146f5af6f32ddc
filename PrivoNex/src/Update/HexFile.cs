using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PrivoNex.Update
{
    /// <summary>
    /// An Intel hex image kept as its record lines. Type and version come from the file name as
    /// ResourceHexFile forms it, e.g. "RotationII_2_14.hex" is type RotationII, version 2.14.
    /// </summary>
    public class HexFile : IUpdateFile
    {
        private List<string> _Lines = new List<string>();

        public double Version { get; private set; }

        public string TypeName { get; private set; }

        public bool Loaded { get; private set; }

        public string Error { get; private set; }

        /// <summary>
        /// With checks, every line must be a valid record, the image must hold data and it must
        /// end with the end record; otherwise Loaded is false and Error says why.
        /// </summary>
        public bool Load(string path, Stream inStream, bool checks)
        {
            Loaded = false;
            Error = null;
            ReadName(Path.GetFileNameWithoutExtension(path));

            using (StreamReader reader = new StreamReader(inStream))
            {
                _Lines = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            }

            if (checks)
            {
                List<HexLine2> records = new List<HexLine2>();
                for (int i = 0; i < _Lines.Count; i++)
                {
                    try
                    {
                        records.Add(new HexLine2(_Lines[i]));
                    }
                    catch (ArgumentException e)
                    {
                        Error = string.Format("Line {0}: {1}", i + 1, e.Message);
                        return false;
                    }
                }
                if (!records.Any(r => r.Type == HexLine2.RecordType.Data))
                {
                    Error = "File holds no data";
                    return false;
                }
                if (records.Last().Type != HexLine2.RecordType.End)
                {
                    Error = "File does not end with the end record";
                    return false;
                }
            }

            Loaded = true;
            return true;
        }

        /// <summary>
        /// The record lines in file order
        /// </summary>
        public List<string> GetCode()
        {
            return new List<string>(_Lines);
        }

        private void ReadName(string name)
        {
            // The last two underscore parts are the major and minor version.
            string[] parts = name.Split('_');
            double version;
            if (parts.Length >= 3 && double.TryParse(parts[parts.Length - 2] + "." + parts[parts.Length - 1], NumberStyles.Float, new CultureInfo("en-US"), out version))
            {
                TypeName = string.Join("_", parts.Take(parts.Length - 2));
                Version = version;
            }
            else
            {
                TypeName = name;
                Version = 0;
            }
        }
    }
}
