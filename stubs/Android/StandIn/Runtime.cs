// Stands in for Android's main looper and activity launcher: the one UI thread, the shown windows and
// the console lines that tell what the app shows. This is the API the host program and the tests use.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;

namespace StandIn
{
    public static class Runtime
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static readonly List<string> lines = new List<string>();
        private static readonly List<Activity> activities = new List<Activity>();
        private static readonly List<Dialog> dialogs = new List<Dialog>();
        private static readonly List<Notification> notifications = new List<Notification>();
        private static Thread thread;

        /// <summary>Starts the UI thread once; later calls do nothing.</summary>
        public static void StartUiThread()
        {
            lock (queue)
            {
                if (thread == null)
                {
                    thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                    thread.Start();
                }
            }
        }

        public static bool IsUiThread => Thread.CurrentThread == thread;

        /// <summary>Queues the action on the UI thread.</summary>
        public static void Post(Action action)
        {
            StartUiThread();
            queue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown here.</summary>
        public static void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Invoke<T>(Func<T> func)
        {
            if (IsUiThread)
            {
                return func();
            }
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>Starts the activity with the intent (its component set to the type) on the UI thread and returns it.</summary>
        public static Activity Start(Type activity, Intent intent = null)
        {
            intent = intent ?? new Intent();
            intent.Component = activity;
            _ = Application.Context;
            return Invoke(() =>
            {
                try
                {
                    return Activity.Launch(intent);
                }
                catch (Exception e)
                {
                    PrintError(e);
                    return CurrentActivity;
                }
            });
        }

        /// <summary>Answers the outside activity (picker, camera...) started last for a result: the caller's OnActivityResult runs on the UI thread.</summary>
        public static void Answer(Result resultCode, Intent data)
        {
            Invoke(() => Activity.Answer(resultCode, data));
        }

        /// <summary>The activity started last and not finished.</summary>
        public static Activity CurrentActivity
        {
            get
            {
                lock (activities)
                {
                    return activities.LastOrDefault();
                }
            }
        }

        /// <summary>Dialogs and bottom sheets now showing, oldest first.</summary>
        public static IReadOnlyList<Dialog> Dialogs
        {
            get
            {
                lock (dialogs)
                {
                    return dialogs.ToArray();
                }
            }
        }

        /// <summary>The notifications posted so far, oldest first: a tap on one sends its ContentIntent.</summary>
        public static IReadOnlyList<Notification> Notifications
        {
            get
            {
                lock (notifications)
                {
                    return notifications.ToArray();
                }
            }
        }

        /// <summary>The device has HMS Core and no Google Play services, as a Huawei phone; false by default.</summary>
        public static bool Hms { get; set; }

        /// <summary>The console lines printed so far.</summary>
        public static IReadOnlyList<string> Lines
        {
            get
            {
                lock (lines)
                {
                    return lines.ToArray();
                }
            }
        }

        internal static void Print(string line)
        {
            lock (lines)
            {
                lines.Add(line);
            }
            Console.WriteLine(line);
        }

        internal static void PrintError(Exception e)
        {
            Print($"error {e.GetType().Name}: {e.Message}");
            Console.WriteLine(e.StackTrace);
        }

        internal static void Track(Activity activity, bool running)
        {
            lock (activities)
            {
                activities.Remove(activity);
                if (running)
                {
                    activities.Add(activity);
                }
            }
        }

        internal static void Track(Dialog dialog, bool showing)
        {
            lock (dialogs)
            {
                dialogs.Remove(dialog);
                if (showing)
                {
                    dialogs.Add(dialog);
                }
            }
        }

        internal static void Track(Notification notification)
        {
            lock (notifications)
            {
                notifications.Add(notification);
            }
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    PrintError(e);
                }
            }
        }

        /// <summary>Continues awaits begun on the UI thread on the UI thread, as the Android looper does.</summary>
        private sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Runtime.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
