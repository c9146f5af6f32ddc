using System;

namespace PrivoNex.Update
{
    /// <summary>
    /// Describes one ErrorCode member: the number reported to the user, its text, category,
    /// device kind and recovery advice.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class UpdateErrorAttribute : Attribute
    {
        public UpdateErrorAttribute(int code, string message, ErrorType type, UpdateDeviceType device, Recovery recovery)
        {
            Code = code;
            Message = message;
            Type = type;
            Device = device;
            Recovery = recovery;
        }

        public int Code { get; }
        public string Message { get; }
        public ErrorType Type { get; }
        public UpdateDeviceType Device { get; }
        public Recovery Recovery { get; }
    }
}
