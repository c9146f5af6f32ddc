using System;
using System.Collections.Generic;
using PrivoNex.Update;

namespace Pulse.Tests
{
    /// <summary>
    /// An update port whose device answers each written line through Reply; a null answer means
    /// no reply, and reading with nothing pending times out.
    /// </summary>
    public class FakeUpdatePort : IUpdatePort
    {
        private readonly Queue<string> _Pending = new Queue<string>();

        public Func<string, string> Reply { get; set; } = line => null;
        public List<string> Sent { get; } = new List<string>();

        public string PortName => "FAKE1";
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }

        public bool TryOpen() => true;
        public void ChangeBaudRate(int newBaud) { }
        public void DiscardBuffers() => _Pending.Clear();
        public void Close() { }

        public void WriteLine(string line)
        {
            Sent.Add(line);
            string reply = Reply(line);
            if (reply != null)
                _Pending.Enqueue(reply);
        }

        public string ReadLine()
        {
            if (_Pending.Count == 0)
                throw new TimeoutException();
            return _Pending.Dequeue();
        }
    }
}
