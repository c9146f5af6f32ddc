using System;
using System.IO;
using System.Resources;

namespace PrivoNex.Update
{
    /// <summary>
    /// Links a file version to a filename within a specific scope
    /// </summary>
    public class ResourceHexFile : IComparable<ResourceHexFile>
    {
        public string Name { get; set; }
        public float Version { get; set; }

        /// <summary>
        /// Creates an instance of the <see cref="ResourceHexFile"/> class
        /// </summary>
        /// <param name="name">The name of the hex file (no extension)</param>
        /// <param name="version">The version of the hex file</param>
        public ResourceHexFile(string name, float version)
        {
            Name = name;
            Version = version;
        }

        /// <summary>
        /// Comparer, allows sorting of hex files
        /// </summary>
        /// <param name="other">The other ResourceHexFile to compare against</param>
        /// <returns>0 if versiosn are same, a number &lt; 0 if this version is older, a number &gt; 0 if its newer</returns>
        public int CompareTo(ResourceHexFile other)
        {
            // Ordering uses Version only, so two files with the same version compare as equal
            // whatever their names.
            return this.Version.CompareTo(other.Version);
        }

        /// <summary>
        /// Loads this resource file using a resource manager
        /// </summary>
        /// <param name="manager">The resource manager to use to open</param>
        /// <returns>A new <see cref="HexFile"/> if opened succesfully, null otherwise </returns>
        public HexFile LoadHex(ResourceManager manager)
        {
            // The extension is added only for the name passed to Load; the resource itself is
            // looked up by Name alone.
            string localname = this.Name + ".hex";
            var hf = new HexFile();
            // A missing resource makes GetObject return null, and the MemoryStream constructor
            // then throws instead of this returning null.
            if (hf.Load(localname, new MemoryStream((byte[])manager.GetObject(this.Name)), true))
                return hf;
            else
                return null;
        }

        /// <summary>
        /// Loads a resource file
        /// </summary>
        /// <param name="manager">The resource manager that contains the file</param>
        /// <returns>HexFile if correct file, null otherwise</returns>
        /// <remarks>
        /// HexFile2 can are created with the constructor HexFile2(stream, byte), not from a hex file
        /// </remarks>
        public HexFile2 LoadHex2(ResourceManager manager)
        {
            // The 200 matches the record size limit used by HexLine2; this method never returns
            // null.
            var hf = new HexFile2(new MemoryStream((byte[])manager.GetObject(this.Name)), 200);
            return hf;
        }
    }
}
