// Stands in for the Visual Studio shell: its main thread, and the calls that Visual Studio makes there on a
// package and its options page. Tests and the example call these entries from any thread.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;

namespace VsShellStub
{
    public static class VsHost
    {
        private static readonly MainThread s_mainThread = new MainThread();

        public static JoinableTaskContext JoinableTaskContext { get; } = new JoinableTaskContext(s_mainThread.Thread, s_mainThread);

        /// <summary>Loads a package: creates it and runs its InitializeAsync to the end.</summary>
        public static TPackage LoadPackage<TPackage>() where TPackage : AsyncPackage, new()
        {
            TPackage package = null;
            s_mainThread.Run(() =>
            {
                package = new TPackage();
                return package.LoadAsync();
            });
            return package;
        }

        /// <summary>Opens the options page that the package's ProvideOptionPage names, and loads its settings.</summary>
        public static DialogPage OpenOptionPage(Type packageType)
        {
            var pageType = packageType.GetCustomAttributes<ProvideOptionPageAttribute>().First().PageType;
            DialogPage page = null;
            s_mainThread.Run(() =>
            {
                page = (DialogPage)Activator.CreateInstance(pageType);
                page.LoadSettingsFromStorage();
                return Task.CompletedTask;
            });
            return page;
        }

        /// <summary>Saves the page's settings, as the OK button of Tools > Options does.</summary>
        public static void SaveOptionPage(DialogPage page)
        {
            s_mainThread.Run(() =>
            {
                page.SaveSettingsToStorage();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// One thread with a message loop. Each posted callback and each operation started on it (async void
        /// methods) counts as pending until it ends.
        /// </summary>
        private sealed class MainThread : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
            private readonly object _gate = new object();
            private int _pending;
            private Exception _error;

            public MainThread()
            {
                Thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var callback in _queue.GetConsumingEnumerable())
                        callback();
                }) { IsBackground = true, Name = "Main thread" };
                Thread.Start();
            }

            public Thread Thread { get; }

            public override void Post(SendOrPostCallback d, object state)
            {
                OperationStarted();
                _queue.Add(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        _error = e;
                    }
                    finally
                    {
                        OperationCompleted();
                    }
                });
            }

            public override void OperationStarted()
            {
                lock (_gate)
                    _pending++;
            }

            public override void OperationCompleted()
            {
                lock (_gate)
                {
                    if (--_pending == 0)
                        Monitor.PulseAll(_gate);
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs work on this thread and returns once it, and all that it started, has finished.</summary>
            public void Run(Func<Task> work)
            {
                Post(async _ => await work(), null);
                lock (_gate)
                {
                    while (_pending > 0)
                        Monitor.Wait(_gate);
                }
                var error = Interlocked.Exchange(ref _error, null);
                if (error != null)
                    ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
