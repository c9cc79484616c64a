/*
 * Runs the app inside the test process against a server the test controls. The static constructor
 * runs once, giving the process a new temporary data directory and routing the console into one
 * shared buffer that Output reads. Each host serves a free loopback port on a background thread
 * and points App's URLs there. A test fills Answers, calls Start, then drives the page with Tap
 * and WaitFor. App's URLs and timer, the environment and the console belong to the whole process,
 * so tests run one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.App;
using DalleLia.Droid;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalleLia.Tests
{
    /// <summary>
    /// Starts the app as the launcher does, against a listener of the test's own on 127.0.0.1 that
    /// answers each path with the document set for it (404 for the others) while Answering is set,
    /// and records the console.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        /// <summary>
        /// Every write goes through syncConsole, whose methods lock the wrapper itself, so
        /// lock(syncConsole) keeps a clear or a read from interleaving with writes from app
        /// threads.
        /// </summary>
        private static readonly StringWriter console = new StringWriter();
        private static readonly TextWriter syncConsole = TextWriter.Synchronized(console);
        private readonly HttpListener listener = new HttpListener();

        public readonly ConcurrentDictionary<string, string> Answers = new ConcurrentDictionary<string, string>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        /// <summary>
        /// Starts set; a test calls Reset to hold every reply after its request is recorded, and
        /// Set to release them.
        /// </summary>
        public readonly ManualResetEventSlim Answering = new ManualResetEventSlim(true);
        public readonly string Url;

        static AppHost()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Console.SetOut(syncConsole);
        }

        public AppHost()
        {
            // Port 0 lets the system choose a free port; the probe is stopped so the HttpListener
            // can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            // With ApiUrl under api/, station calls arrive as /api/... paths, while lookups such
            // as /search arrive at the root.
            App.ApiUrl = Url + "api/";
            App.ITunesUrl = Url;
            // Removes a location left by an earlier test, so the Geolocation stub returns null
            // unless this test sets one.
            Environment.SetEnvironmentVariable("DALLELIA_LOCATION", null);
            lock (syncConsole)
            {
                console.GetStringBuilder().Clear();
            }
        }

        public static string Output
        {
            get
            {
                lock (syncConsole)
                {
                    return console.ToString();
                }
            }
        }

        /// <summary>
        /// Calls MainActivity.OnCreate as Android does, and returns the page it shows. A pollTimer
        /// given takes the place of the page's 15-second one.
        /// </summary>
        public NowPlayingPage Start(TimerClass pollTimer = null)
        {
            App.NowPlayingtimer?.Stop();
            App.NowPlayingtimer = pollTimer;
            new Instrumentation().CallActivityOnCreate(new MainActivity(), null);
            return (NowPlayingPage)((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage;
        }

        public static void Tap(Page page, string name)
        {
            var view = page.FindByName<View>(name);
            foreach (var recognizer in view.GestureRecognizers)
            {
                new Instrumentation().RunOnMainSync(() => ((TapGestureRecognizer)recognizer).SendTapped(view));
            }
        }

        /// <summary>
        /// Polls every 20 ms and fails the test with the given text once 15 seconds pass.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                // Dispose may close the listener at any point of an answer.
                try
                {
                    var context = listener.GetContext();
                    // RawUrl keeps the query string for tests to match. It is queued before the
                    // wait, so held requests are still counted. Answers are matched on the path
                    // alone.
                    Requests.Enqueue(context.Request.RawUrl);
                    Answering.Wait();
                    if (Answers.TryGetValue(context.Request.Url.AbsolutePath, out var answer))
                    {
                        var body = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                }
            }
        }

        public void Dispose()
        {
            App.NowPlayingtimer?.Stop();
            listener.Close();
        }
    }
}
