// Stand-in for the licence server that VisioTask's SystemManagement.HttpBaseRegister asks to
// register a key (the real server is not available). It listens on this machine only, at the
// address of the Settings row "LicenceServerUrl" (default SystemManagement.defaultLicenceServerUrl)
// or at the prefix given as the first argument, and refuses every registration: each request
// gets the answer 103 (the key does not correspond to the definition). It never accepts a key.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenceServerStandIn
{
    public static class Program
    {
        public const string DefaultPrefix = "http://localhost:8731/visiotask/register/";
        public const string Refusal = "103";

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            Start(prefix);
            Console.WriteLine("Licence server stand-in refusing every registration at " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering at prefix on a background thread; Stop the returned listener to end it.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread thread = new Thread(() => Serve(listener));
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        static void Serve(HttpListener listener)
        {
            try
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] answer = Encoding.ASCII.GetBytes(Refusal);
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "text/plain";
                    context.Response.ContentLength64 = answer.Length;
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
