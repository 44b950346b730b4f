using System.IO;
using System.IO.Pipes;
using System.Threading;
using SystemDefs;
namespace ThirdPartyPipe
{
    /// <summary>
    /// Sends reports to one local client at a time over a named pipe, allowing up to 10 server
    /// instances.
    /// </summary>
    public class ThirdPartyReporter
    {
        int numUsers = 10;
        private string pipeName;
        private bool enabled;

        public bool EnableThirdPartyStreaming
        {
            get { return enabled; }
            set { enabled = value; }
        }
        
        public ThirdPartyReporter(string pipename)
        {
            pipeName = pipename;
        }
        
        public void reportConsumer(string report)
        {
            this.pipeWriter(report);
        }
        
        private void pipeWriter(string report)
        {
            if (this.EnableThirdPartyStreaming)
            {
                // Each report gets its own thread and pipe instance, which waits for a client.
                System.Threading.Thread server = new System.Threading.Thread(this.pipeWriterThread);
                server.IsBackground = true;
                server.Start(report);
            }
        }
        // Start the pipe writer as a new thread.
        private void pipeWriterThread(object report)
        {
            
            string sentstring = (string)report;
            // Blocks the worker thread until a client connects. A report made while all numUsers
            // instances wait is logged and dropped.
            try
            {
                using (NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, numUsers))
                {
                    pipeServer.WaitForConnection();
                    StreamString ss = new StreamString(pipeServer);
                    ss.WriteString(sentstring);
                }
            }
            catch (IOException e)
            {
                WCSMonitor.EventMon.LogWarning(e.Message.ToString());
            }
        }
    }
}
