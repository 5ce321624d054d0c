/*
 * Collects the outcome of a conversion. The warning, parameterError and runtimeError calls each OR
 * their flag into Status and append their text as a new line to one buffer that Message returns,
 * so several problems can pile up in one result.
 */
using System;
using System.Text;

namespace Telrarel.ABFCvt
{
    public class ABFConverterResult
    {
        [Flags]
        public enum STATUS : byte { Ok = 0, Warning = 1, ParameterError = 2, RuntimeError = 4, }

        public STATUS Status { get; internal set; }
        private StringBuilder errorMsg = new StringBuilder();
        public string Message { get { return this.errorMsg.ToString(); } }
        public Exception innerException { get; internal set; }
        /// <summary>
        /// True when either error bit is set, whatever the Warning bit says. A result can be
        /// IsError and IsWarning at once, while IsOK needs every bit clear.
        /// </summary>
        public bool IsError { get { if ((Status & (STATUS.ParameterError | STATUS.RuntimeError)) != 0) { return true; } else { return false; } } }
        public bool IsWarning { get { if ((Status & (STATUS.Warning)) != 0) { return true; } else { return false; } } }
        public bool IsOK { get { if (Status == STATUS.Ok) { return true; } else { return false; } } }
        public ABFConverterResult()
        {
            Status = STATUS.Ok;
            innerException = null;
        }
        internal void warning(string message)
        {
            this.Status |= ABFConverterResult.STATUS.Warning;
            errorMsg.AppendLine(message);
        }
        internal void parameterError(string message)
        {
            this.Status |= STATUS.ParameterError;
            errorMsg.AppendLine(message);
        }
        internal void runtimeError(string message)
        {
            this.Status |= STATUS.RuntimeError;
            errorMsg.AppendLine(message);
        }
    }
}
