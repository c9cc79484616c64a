// Stand-in for the Android APIs that the head calls (Mono.Android): services run in this process,
// one main thread runs the app's UI work, and MediaPlayer prints what it would play.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    public class Activity : Android.Content.Context
    {
        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }
    }

    /// <summary>
    /// Drives an activity's lifecycle as the system does, on the main thread.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Android.OS.Bundle icicle) => RunOnMainSync(() => activity.OnCreate(icicle));

        /// <summary>
        /// Runs runner on the main thread and returns when it has run.
        /// </summary>
        public void RunOnMainSync(Action runner)
        {
            // Runs the action inline when already on the main thread, whereas Android's
            // Instrumentation.runOnMainSync throws when called from the main thread.
            if (Android.OS.Looper.MainLooper.IsCurrentThread)
            {
                runner();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Android.OS.Looper.MainLooper.Post(() =>
                {
                    runner();
                    done.Set();
                });
                done.Wait();
            }
        }
    }

    public abstract class Service : Android.Content.Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Android.Content.Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract Android.OS.IBinder OnBind(Android.Content.Intent intent);

        public virtual void OnDestroy()
        {
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}

namespace Android.Content
{
    public class Context
    {
        // One running instance per service class, as Android keeps them.
        private static readonly Dictionary<Type, Android.App.Service> services = new Dictionary<Type, Android.App.Service>();
        private static int startId;

        public void StartService(Intent service)
        {
            Android.App.Service running;
            lock (services)
            {
                if (!services.TryGetValue(service.Component, out running))
                {
                    running = services[service.Component] = (Android.App.Service)Activator.CreateInstance(service.Component);
                    running.OnCreate();
                }
            }
            // OnCreate and OnStartCommand run synchronously on the caller's thread, with flags
            // always 0 and one start-id counter shared by every service. Android delivers them
            // later on the main thread and numbers starts per service.
            running.OnStartCommand(service, 0, ++startId);
        }

        public bool StopService(Intent name)
        {
            Android.App.Service running;
            lock (services)
            {
                if (!services.TryGetValue(name.Component, out running))
                {
                    return false;
                }
                services.Remove(name.Component);
            }
            // OnDestroy runs synchronously on the caller's thread, whereas Android delivers it
            // later on the main thread.
            running.OnDestroy();
            return true;
        }
    }

    public class Intent
    {
        private readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal Type Component { get; }

        public string Action { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    /// <summary>
    /// The main thread's message loop: its thread runs each posted action in turn, with a
    /// SynchronizationContext that posts back to it, as Xamarin.Android's does, so that an await
    /// begun there goes on there. An exception that an action throws ends the app.
    /// </summary>
    public sealed class Looper
    {
        public static Looper MainLooper { get; } = new Looper();

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        private Looper()
        {
            thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        internal void Post(Action action) => queue.Add(action);

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly Looper looper;

            public LooperContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string uriString;

        private Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => uriString;
    }
}

namespace Android.Media
{
    /// <summary>
    /// Prints what it plays instead of playing sound.
    /// </summary>
    public class MediaPlayer
    {
        private Android.Net.Uri dataSource;

        public event EventHandler Prepared;

        public void SetDataSource(Android.Content.Context context, Android.Net.Uri uri) => dataSource = uri;

        /// <summary>
        /// Raises Prepared synchronously before returning, whereas Android's MediaPlayer prepares
        /// in the background and raises Prepared afterwards.
        /// </summary>
        public void PrepareAsync() => Prepared?.Invoke(this, EventArgs.Empty);

        public void Start() => Console.WriteLine($"[audio] playing {dataSource}");

        public void Stop() => Console.WriteLine("[audio] stopped");

        public void Release() => Console.WriteLine("[audio] released");
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
