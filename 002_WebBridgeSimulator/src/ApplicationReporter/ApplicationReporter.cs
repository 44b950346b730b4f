 /*
  * Relays each weather report string from a weatherReportProcessor to one client app over an
  * outbound named pipe. subscribeToReports runs subscribeOnConnection on a thread-pool thread, so
  * the caller does not block while the pipe waits for a client. Only after a client connects is
  * reportConsumer attached to the processor's newReport event. Each later report is written as a
  * length-prefixed UTF-8 string, but only while EnableApplicationStreaming is true and the pipe is
  * connected. IO errors are logged as warnings rather than thrown.
  */
 using System;
using System.Runtime.Remoting.Messaging;
using System.Security.Principal;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;

using WeatherReportProcessing;
using WCSMonitor;
using SystemDefs;

namespace ApplicationReporter
{
     public class ApplicationReporter
    {
         private string pipeName;
         private NamedPipeServerStream pipeServer;
         private Thread server;
         private System.Runtime.Remoting.Contexts.Context serverContext;
        
         private bool enable;
         /// <summary>
         /// Toggled by the service's AppOpen and AppClosing commands; it starts false, so nothing
         /// is written until the app announces itself.
         /// </summary>
         public bool EnableApplicationStreaming
       {
           get
           {
               return enable;
           }
           set
           {
               enable = value;
           }
       }
        private int numUsers = 1;

        public ApplicationReporter(string pipename)
        {
            pipeName = pipename;
            // An output-only byte pipe (Mono has no message pipes here) allowing at most two server
            // instances; this object holds one of them.
            pipeServer = new NamedPipeServerStream(pipeName,
                                                    PipeDirection.Out,
                                                    2,
                                                    PipeTransmissionMode.Byte,
                                                    PipeOptions.Asynchronous);
        }

            /// <summary>
            /// Matches subscribeOnConnection so it can be run through BeginInvoke.
            /// </summary>
            private delegate void subscribeMe(weatherReportProcessor wrp);


        public void subscribeToReports(weatherReportProcessor wrp)
        {
            subscribeMe subFn = 
                new subscribeMe(subscribeOnConnection);

           // BeginInvoke returns at once; Done is called when subscribeOnConnection finishes, and
           // the "done" state object is not read there.
           subFn.BeginInvoke(wrp, new AsyncCallback(Done), "done");
        }

        public void subscribeOnConnection(weatherReportProcessor wrp)
        {
            // Blocks until a client connects; reports raised before that never reach this
            // reporter, because the handler is not yet attached.
            pipeServer.WaitForConnection();
            wrp.newReport += reportConsumer;
        }

        public void reportConsumer(string report)
        {
            pipeWriter(report);
        }

        private void pipeWriter(string report)
        {
            try
            {
                // A report arriving while streaming is disabled or no client is connected is
                // dropped, not queued.
                if ( EnableApplicationStreaming && pipeServer.IsConnected)
                {
                    // The BinaryWriter leaves pipeServer open, so the app gets every later report too.
                    using (BinaryWriter bw = new BinaryWriter(pipeServer, new System.Text.UTF8Encoding(), true))
                    {
                        // BinaryWriter.Write(string) prefixes the UTF-8 bytes with their length as
                        // a 7-bit encoded integer, so the reader must use BinaryReader.ReadString.
                        bw.Write(report);
                        bw.Flush();
                    }
                }
            }
            catch (System.IO.IOException ioe)
            {
                EventMon.LogWarning(ioe.Message.ToString());
            }
        }

        internal void Done(IAsyncResult cookie)
        {
            AsyncResult ar = (AsyncResult)cookie;
            subscribeMe del = (subscribeMe)ar.AsyncDelegate;
            
            // EndInvoke completes the asynchronous call and rethrows any exception that
            // subscribeOnConnection raised, here on the callback thread.
            del.EndInvoke(cookie);
            
        }

        private void pipeWriterThread(object report)
        {

            string s = (string)report;
            pipeServer.WaitForConnection();
            try
            {
                // StreamString frames the text as a 2-byte big-endian length followed by UTF-16
                // bytes, unlike pipeWriter's BinaryWriter format.
                StreamString ss = new StreamString(pipeServer);
                ss.WriteString(s);
            }
            catch (System.IO.IOException ioe)
            {
                EventMon.LogWarning(ioe.Message.ToString());
            }
            // Closing pipeServer ends it for this reporter; later writes or waits on it fail.
            pipeServer.Close();
        }
       
    }

}
