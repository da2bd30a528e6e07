/*
 * Builds each log entry as text: a millisecond timestamp, the level and the type name in brackets,
 * the message, and then any exception chain on the following lines. The string-only and
 * Exception-only overloads pass through to the five-argument GetMessage. That method appends to
 * the caller's StringBuilder or to a new one. GetExceptionMessage walks inner exceptions
 * recursively. LogFileName_TimeStamp supplies the second-resolution stamp used in file names.
 */
using System;
using System.Text;

namespace Nokia.MetadataProvider.Utilities.Logging
{
    internal class LogFormatterImpl
    {
        public string TimeStampString
        {
            get
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
        }

        public string LogFileName_TimeStamp
        {
            get
            {
                return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            }
        }

        public string GetMessage(Type t, LogLevel level, Exception ex, string message)
        {
            // Passing null for sb makes the full overload allocate a new builder, which is then
            // converted to the returned string.
            return GetMessage(t, level, null, ex, message).ToString();
        }

        public string GetMessage(Type t, LogLevel level, Exception ex)
        {
            return GetMessage(t, level, ex, null);
        }

        public string GetMessage(Type t, LogLevel level, string message)
        {
            return GetMessage(t, level, null, message);
        }

        public StringBuilder GetMessage(Type t, LogLevel level, StringBuilder sb, Exception ex)
        {
            return GetMessage(t, level, sb, ex, null);
        }

        public StringBuilder GetMessage(Type t, LogLevel level, StringBuilder sb, Exception ex, string message)
        {
            if (sb == null)
            {
                sb = new StringBuilder();
            }

            // Date and time.
            sb.Append(TimeStampString);
            sb.Append(" ");

            // Log level.
            sb.Append("[").Append(level).Append("]");
            sb.Append(" ");

            // Class name.
            sb.Append("[").Append(t.Name).Append("]");
            sb.Append(" ");

            // Application message.
            if (!string.IsNullOrEmpty(message))
            {
                // A null or empty message adds nothing, so the entry ends after the class name and
                // its trailing space.
                sb.Append(message);
            }

            // Exception (if any).
            if (ex == null)
            {
                return sb;
            }

            sb.AppendLine();
            // Each exception header in the chain is indented by two spaces.
            int indent = 2;
            GetExceptionMessage(sb, ex, indent);

            return sb;
        }

        private StringBuilder GetExceptionMessage(StringBuilder sb, Exception ex, int indent)
        {
            if (ex == null)
            {
                return sb;
            }

            if (sb == null)
            {
                sb = new StringBuilder();
            }
            // Every level of the chain uses the same indent, so inner exceptions line up with the
            // outer one instead of nesting deeper.
            string pad = new string(' ', indent);

            sb.Append(pad).Append(ex.GetType().Name).Append(": ").Append(ex.Message).AppendLine();
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                sb.Append(ex.StackTrace);
            }
            else
            {
                // An exception that was never thrown has no stack trace, so this placeholder keeps
                // the layout the same.
                sb.Append("<stack trace is unavailable>");
            }

            sb.AppendLine();
            if (ex.InnerException == null)
            {
                return sb;
            }

            // For example, an InvalidOperationException wrapping an IOException gives "
            // InvalidOperationException: msg", then its trace, then "  Inner Exception:
            // IOException: msg" on a single line.
            sb.Append(pad);
            sb.Append("Inner Exception: ");
            GetExceptionMessage(sb, ex.InnerException, indent);

            return sb;
        }
    }
}
