/*
 * Turns the last Win32 error into readable text: the code left by the latest native call goes to
 * the system FormatMessage, and the message is wrapped with the caller's function name for display
 * or logging.
 */
using System;
using System.Runtime.InteropServices;

namespace DSP8_50_MVVM
{
    internal sealed class Debugging
    {
        internal string ResultOfApiCall(string functionName)
        {
            string buffer = new string(Convert.ToChar(0), 129);
            // Read this before any other native call, since a later call can overwrite the
            // last-error value.
            int libraryError = Marshal.GetLastWin32Error();
            
            long argumentsPointer = 0;
            int count = NativeMethods.FormatMessage(NativeMethods.FormatMessageFromSystem, ref argumentsPointer, libraryError, 0, buffer, 128, 0);
            // System messages end in CR LF, so a count of 39 removes the two characters at index
            // 37 and 38.
            if (count > 2)
                buffer = buffer.Remove(count - 2, 2);

            buffer = Environment.NewLine + functionName + Environment.NewLine + "Result = " + buffer + Environment.NewLine;
            return buffer;
        }

        internal static class NativeMethods
        {
            internal const short FormatMessageFromSystem = 0x1000;

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern int FormatMessage(int dwFlags, ref long lpSource, int dwMessageId, int dwLanguageId, string lpBuffer, int nSize, int arguments);
        }
    }
}
