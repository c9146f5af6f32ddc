/*
 * A disposable, line-based link named by its port, with calls that send a line and read back text,
 * a converted value or an acknowledgement.
 */
using PrivoNex.Server;
using System;

namespace PrivoNex
{
    public interface IConnection : IDisposable
    {
        string SendLineGetLine(string line);
        bool SendLineGet<T>(string line, ref T result) where T : IConvertible;
        bool SendLineGetAck(string line);
        bool SendLine(string line);

        bool ReadLine(ref string result);

        void ClearBuffers();


        string PortName { get; }

        event EventHandler<TimeoutEventArgs> TimeoutStatusChanged;
        event EventHandler<PrintEventArgs> Print;
    }
}
