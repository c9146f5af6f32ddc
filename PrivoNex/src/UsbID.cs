using System;

namespace PrivoNex
{
    /// <summary>
    /// Holds vendor and product IDs as strings in whatever form the caller supplies; nothing here
    /// validates them.
    /// </summary>
    public class UsbID
    {
        public String VendorId { get; set; }
        public String ProductId { get; set; }

        public UsbID()
        {

        }

        /// <summary>
        /// Create a USB Device ID using the VID and PID as strings
        /// </summary>
        public UsbID(String vid, String pid)
        {
            VendorId = vid;
            ProductId = pid;
        }
    }
}
