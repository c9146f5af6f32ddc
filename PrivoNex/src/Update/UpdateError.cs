using System.Reflection;

namespace PrivoNex.Update
{
    /// <summary>
    /// One update failure: the number, text, category, device kind and recovery come from the
    /// UpdateError attribute of its ErrorCode member; Extra carries detail such as the offending
    /// line, and Port is set by whoever reports the failure.
    /// </summary>
    public class UpdateError
    {
        public UpdateError(ErrorCode error)
            : this(error, null)
        {
        }

        public UpdateError(ErrorCode error, string extra)
        {
            Error = error;
            Extra = extra;

            UpdateErrorAttribute attribute = typeof(ErrorCode).GetField(error.ToString()).GetCustomAttribute<UpdateErrorAttribute>();
            Code = attribute.Code;
            Message = attribute.Message;
            Type = attribute.Type;
            Device = attribute.Device;
            Recovery = attribute.Recovery;
        }

        public ErrorCode Error { get; }
        public int Code { get; }
        public string Message { get; }
        public ErrorType Type { get; }
        public UpdateDeviceType Device { get; }
        public Recovery Recovery { get; }
        public string Extra { get; }
        public string Port { get; set; }
    }
}
