/*
 * Part of the service stand-ins under stubs/ (EsseDataService, Opendap), compiled into each: their
 * Main, and the HttpListener on 127.0.0.1 at a given port that hands the requests, one by one on a
 * thread, to the stand-in's Respond.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;

namespace StandIns
{
    public abstract class LocalServer
    {
        private HttpListener listener;
        private Thread thread;

        /// <summary>Listens on the port and answers the requests one by one on a thread.</summary>
        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
            listener.Start();
            thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        /// <summary>
        /// A stand-in's Main: with the arguments "&lt;port&gt; &lt;what it serves&gt;", create builds the
        /// server from the second; it listens on the port until the process ends.
        /// </summary>
        protected static void Run(string[] args, string usage, Func<string, LocalServer> create)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: mono " + usage);
                Environment.Exit(2);
            }
            LocalServer server = create(args[1]);
            server.Start(int.Parse(args[0], CultureInfo.InvariantCulture));
            Console.WriteLine("Serving {0} at http://127.0.0.1:{1}/", args[1], args[0]);
            server.thread.Join();
        }

        /// <summary>Writes the whole response to the request and closes it.</summary>
        protected abstract void Respond(HttpListenerContext context);

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Respond(context);
            }
        }
    }
}
