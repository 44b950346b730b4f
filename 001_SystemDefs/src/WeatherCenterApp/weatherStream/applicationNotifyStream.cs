/*
 * Client end of a local, inbound named pipe that waits for one notification string from the
 * service and then closes.
 */
using System.IO.Pipes;
using SystemDefs;

namespace WeatherCenterApp.weatherStream
{
    public class applicationNotifyStream
    {
        private static int numClients = 1;
        private NamedPipeClientStream pipeClient;
        private string pipeName;

        public applicationNotifyStream(string pipename)
        {
            pipeName = pipename;
            pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.In, PipeOptions.None);
        }

        /// <summary>
        /// Connects to the pipe and waits for one notification string
        /// </summary>
        public void streaming()
        {
            // Connect blocks with no timeout until the server end of the pipe exists; because the
            // pipe is closed in finally, each instance can do this only once.
            pipeClient.Connect();
            try
            {
                StreamString ss = new StreamString(pipeClient);
                int received = ss.ReadString().Length;
            }
            finally
            {
                pipeClient.Close();
            }
            return;
        }
    }

}
