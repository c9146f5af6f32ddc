/*
 * Static helpers find USB serial connections by USB ID, with one product ID for normal ports and
 * another for loader ports, and can send "PROG" to each connection in a list. The constructor only
 * stores the given hex file.
 */
using PrivoNex;
using PrivoNex.Update;
using System.Collections.Generic;

namespace Pulsar
{
    public class UpdateDomeL5
    {
        private HexFile _HexFile;
        public UpdateDomeL5(HexFile hexFile)
        {
            _HexFile = hexFile;
        }

        public static void PutIntoProgrammingMode(List<PrivonexConnection> ports)
        {
            foreach (PrivonexConnection port in ports)
            {
                port.SendLine("PROG");
            }
        }
        public static List<PrivonexConnection> GetDomeL5Ports()
        {
            List<PrivonexConnection> list = new List<PrivonexConnection>();

            // Each matching serial port name gets a new PrivonexConnection in the returned list.
            foreach (string comport in UsbSerialPorts.Find(new UsbID("3592", "03E9")))
            {
                list.Add(new PrivonexConnection(comport));
            }

            return list;
        }
        public static List<PrivonexConnection> GetDomeL5LoaderPorts()
        {
            List<PrivonexConnection> list = new List<PrivonexConnection>();

            foreach (string comport in UsbSerialPorts.Find(new UsbID("3592", "83E9")))
            {
                list.Add(new PrivonexConnection(comport));
            }

            return list;
        }
    }
}
