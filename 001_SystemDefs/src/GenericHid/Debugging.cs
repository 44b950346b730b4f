using System;
using System.Collections;			//Arraylist
using System.Diagnostics;			//StackTrace
using System.Runtime.InteropServices;	//DllImport, MarshalAs

namespace GenericHid
{
    /// <summary>
    /// Debugging.
    /// </summary>
    internal sealed class Debugging
    {
        //FormatMessage retrieves the message string for an error code.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int FormatMessage(
            int dwFlags,
            ref long lpSource,
            int dwMessageId,
            int dwLanguageId,
            System.Text.StringBuilder lpBuffer,
            int nSize,
            int Arguments
            );

        /// <summary>
        /// Tells FormatMessage to look the code up in the system message table; lpSource is then
        /// ignored, which is why a zero is passed by reference.
        /// </summary>
        internal const short FORMAT_MESSAGE_FROM_SYSTEM = 0x1000;

        //Abstract: reports the result of calls to API routines:	
        internal string ResultOfAPICall(string functionName)
        {
            int bytes = 0;
            int errorNum = 0;
            string message = "";

            // One more than the 128 characters FormatMessage may write, leaving room for the
            // terminating null.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(129);
            // Read before anything else; any later P/Invoke declared with SetLastError would
            // overwrite the code being reported.
            errorNum = Marshal.GetLastWin32Error();
            long source = 0;

            //Get the message for the error code:
            bytes = (Debugging.FormatMessage(
                Debugging.FORMAT_MESSAGE_FROM_SYSTEM,
                ref source,
                errorNum,
                0,
                buffer,
                128,
                0
                )
            );
            message = buffer.ToString();

            //Trim message by removing carriage return and  linefeed: 
            if (bytes > 2)  //the message isn't a blank string
            {
                // FormatMessage returns characters written, not bytes, and 0 when the lookup
                // fails; system messages end in CR LF, which the last two characters hold.
                message = message.Remove((bytes - 2), 2);
            }
            //	end trim message.

            //Compose a string containing the name of the function that returned the error: 
            message = "\r\n" + functionName + "\r\n" + "Result = " + message + "\r\n";

            return message;
        }
    }

}
