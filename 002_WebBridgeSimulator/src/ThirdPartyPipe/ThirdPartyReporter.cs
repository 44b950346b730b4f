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
        private NamedPipeServerStream pipeServer;
        private bool enabled;
        private System.Threading.Thread server;

        public bool EnableThirdPartyStreaming
        {
            get { return enabled; }
            set { enabled = value; }
        }
        
        public ThirdPartyReporter(string pipename)
        {
            pipeName = pipename;
            // One pipe instance and one thread are created per reporter. Both are single-use.
            this.pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, numUsers);
            this.server = new System.Threading.Thread(this.pipeWriterThread);
        }
        
        public void reportConsumer(string report)
        {
            this.pipeWriter(report);
        }
        
        private void pipeWriter(string report)
        {
            if (this.EnableThirdPartyStreaming)
            {
                // Thread.Start can run only once per thread, so a second report while streaming is
                // enabled throws ThreadStateException.
                this.server.Start(report);
            }
        }
        // Start the pipe writer as a new thread.
        private void pipeWriterThread(object report)
        {
            
            string sentstring = (string)report;
            // Blocks the worker thread until a client connects. Only IOException from the write is
            // caught.
            this.pipeServer.WaitForConnection();
            try
            {
                StreamString ss = new StreamString(this.pipeServer);
                ss.WriteString(sentstring);
            }
            catch (IOException e)
            {
                WCSMonitor.EventMon.LogWarning(e.Message.ToString());
            }
            // Closes the pipe after one message; this instance cannot accept another client.
            pipeServer.Close();
        }
    }
}
