using System;
using System.Net;
using WCSMonitor;

namespace WebPortalInterface
{
    /// <summary>
    /// Sends web bridge messages to the web portal as HTTP GETs of url?id=mac followed by the
    /// message. A portal that can't be reached is logged, never thrown to the reader that reported.
    /// </summary>
    public class webPortalReporter
    {
        public static bool enabled = false;
        public static string mac = "";
        private string url;

        public webPortalReporter(string url)
        {
            this.url = url;
        }

        public void reportConsumer(string report)
        {
            if (enabled)
            {
                send(report);
            }
        }

        public void Register()
        {
            send("&mt=register");
        }

        private void send(string message)
        {
            try
            {
                WebRequest request = WebRequest.Create(url + "?id=" + mac + message);
                using (WebResponse response = request.GetResponse())
                {
                }
            }
            catch (Exception e)
            {
                EventMon.LogWarning("Web portal not reached: " + e.Message);
            }
        }
    }
}
