// Stand-in for the phone that runs the app: the Android head's activity and the Xamarin.Forms Android platform
// (Xamarin.Forms.Platform.Android). It installs what Xamarin.Forms asks of a platform (PhoneServices), runs the
// one main thread, shows pages and dialogs by printing them, answers dialogs with answers queued by its caller,
// and holds the network state. It renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>
    /// The phone: its main thread, the page it shows, its dialogs and its network.
    /// </summary>
    public static class Phone
    {
        static readonly object Gate = new object();
        static readonly object Subscriber = new object();
        static readonly Queue<string> Answers = new Queue<string>();
        static readonly List<PhoneDialog> ShownDialogs = new List<PhoneDialog>();
        static readonly List<Exception> Crashes = new List<Exception>();
        static readonly ManualResetEventSlim Closed = new ManualResetEventSlim();
        static List<Page> visibleChain = new List<Page>();
        static MainLoop loop;
        static bool isConnected = true;
        static OSAppTheme theme = OSAppTheme.Light;

        /// <summary>
        /// Where the phone prints what it shows.
        /// </summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>
        /// The app's private data folder (preferences, files); set it before the app starts to use another.
        /// </summary>
        public static string DataDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarmeNix");

        /// <summary>
        /// The app's version name, as the head's manifest gives it.
        /// </summary>
        public static string AppVersion { get; set; } = "1.0";

        /// <summary>
        /// The app's version code (its build number), as the head's manifest gives it.
        /// </summary>
        public static string AppBuild { get; set; } = "1";

        /// <summary>
        /// Raised on the main thread when a page becomes the visible one.
        /// </summary>
        public static event Action<Page> PageShown;

        /// <summary>
        /// Raised when a dialog is shown, before it is answered.
        /// </summary>
        public static event Action<PhoneDialog> DialogShown;

        /// <summary>
        /// Raised on the main thread when the network is lost or comes back.
        /// </summary>
        public static event Action NetworkChanged;

        /// <summary>
        /// The app that runs on the phone (see LaunchApp).
        /// </summary>
        public static Application App { get; private set; }

        /// <summary>
        /// The page the user sees now.
        /// </summary>
        public static Page VisiblePage { get; private set; }

        /// <summary>
        /// Every dialog shown so far, with its answer.
        /// </summary>
        public static IReadOnlyList<PhoneDialog> Dialogs
        {
            get
            {
                lock (Gate)
                {
                    return ShownDialogs.ToArray();
                }
            }
        }

        /// <summary>
        /// What the app threw on the main thread (a real phone would close the app).
        /// </summary>
        public static IReadOnlyList<Exception> Errors
        {
            get
            {
                lock (Gate)
                {
                    return Crashes.ToArray();
                }
            }
        }

        /// <summary>
        /// Whether the phone has a network; true at start. Setting it raises NetworkChanged.
        /// </summary>
        public static bool IsConnected
        {
            get => isConnected;
            set
            {
                if (isConnected == value)
                {
                    return;
                }
                isConnected = value;
                Print(value ? "network connected" : "network lost");
                loop?.Post(_ => NetworkChanged?.Invoke(), null);
            }
        }

        /// <summary>
        /// The theme the phone's system asks for; Light at start.
        /// </summary>
        public static OSAppTheme Theme
        {
            get => theme;
            set
            {
                theme = value;
                loop?.Post(_ => Application.Current?.TriggerThemeChanged(new AppThemeChangedEventArgs(value)), null);
            }
        }

        /// <summary>
        /// Whether the caller runs on the main thread.
        /// </summary>
        public static bool IsMainThread => loop != null && loop.IsCurrent;

        /// <summary>
        /// Brings the phone up: installs the platform services for Xamarin.Forms and starts the main thread.
        /// </summary>
        public static void Start()
        {
            lock (Gate)
            {
                if (loop != null)
                {
                    return;
                }
                loop = new MainLoop();
            }
            Device.PlatformServices = new PhoneServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
                Show(new PhoneDialog("alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }, args.Cancel),
                    answer => args.SetResult(answer != null && answer == args.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new List<string> { args.Destruction };
                buttons.AddRange(args.Buttons ?? new string[0]);
                buttons.Add(args.Cancel);
                Show(new PhoneDialog("action sheet", args.Title, null, buttons, args.Cancel), args.SetResult);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, args) =>
                Show(new PhoneDialog("prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel }, null), args.SetResult));
            loop.Start();
            Print("started");
        }

        /// <summary>
        /// Creates the app on the main thread (as the activity does), starts it and shows its first page.
        /// </summary>
        public static Application LaunchApp(Func<Application> create)
        {
            Start();
            Closed.Reset();
            return InvokeOnMainThread(() =>
            {
                var app = create();
                Application.Current = app;
                App = app;
                Print("launches " + app.GetType().FullName);
                app.SendStart();
                AfterWork();
                return app;
            });
        }

        /// <summary>
        /// Queues the answer to the next dialog: for an alert the text of the button to tap, for an action sheet
        /// the button, for a prompt the text typed (null cancels it). Without one a dialog is cancelled.
        /// </summary>
        public static void QueueAnswer(string answer)
        {
            lock (Gate)
            {
                Answers.Enqueue(answer);
            }
        }

        /// <summary>
        /// Drops the queued answers that no dialog took.
        /// </summary>
        public static void ClearAnswers()
        {
            lock (Gate)
            {
                Answers.Clear();
            }
        }

        /// <summary>
        /// Runs the action later on the main thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            Loop.Post(_ => action(), null);
        }

        /// <summary>
        /// Runs the function on the main thread and waits for its result.
        /// </summary>
        public static T InvokeOnMainThread<T>(Func<T> func)
        {
            var result = default(T);
            Loop.Send(_ => result = func(), null);
            return result;
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public static void InvokeOnMainThread(Action action)
        {
            Loop.Send(_ => action(), null);
        }

        /// <summary>
        /// Runs the function on the main thread; the task ends with its result.
        /// </summary>
        public static Task<T> InvokeAsync<T>(Func<T> func)
        {
            return InvokeAsync(() => Task.FromResult(func()));
        }

        /// <summary>
        /// Runs the action on the main thread; the task ends when it has run.
        /// </summary>
        public static Task InvokeAsync(Action action)
        {
            return InvokeAsync(() =>
            {
                action();
                return Task.FromResult(true);
            });
        }

        /// <summary>
        /// Runs the asynchronous function on the main thread; the task ends when the function's task ends.
        /// </summary>
        public static Task InvokeAsync(Func<Task> func)
        {
            return InvokeAsync(async () =>
            {
                await func();
                return true;
            });
        }

        /// <summary>
        /// Runs the asynchronous function on the main thread; the task ends with the function's result.
        /// </summary>
        public static Task<T> InvokeAsync<T>(Func<Task<T>> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    done.SetResult(await func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Waits until the condition, checked on the main thread, holds; false if the time runs out first.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!InvokeOnMainThread(condition))
            {
                if (DateTime.UtcNow >= end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Presses the phone's back button: the page on top handles it, else a modal page is closed, a navigation
        /// page goes back, and at the first page the app closes.
        /// </summary>
        public static void PressBack()
        {
            BeginInvokeOnMainThread(() =>
            {
                Print("back pressed");
                var root = Application.Current?.MainPage;
                if (root == null)
                {
                    return;
                }
                var modals = root.Navigation.ModalStack;
                if (modals.Count > 0)
                {
                    if (!modals[modals.Count - 1].SendBackButtonPressed())
                    {
                        root.Navigation.PopModalAsync();
                    }
                }
                else if (!root.SendBackButtonPressed())
                {
                    Quit();
                }
            });
        }

        /// <summary>
        /// Closes the app, as the user or the app's own quit does.
        /// </summary>
        public static void Quit()
        {
            if (Closed.IsSet)
            {
                return;
            }
            BeginInvokeOnMainThread(() =>
            {
                if (Closed.IsSet)
                {
                    return;
                }
                App?.SendSleep();
                Print("app closed");
                Closed.Set();
            });
        }

        /// <summary>
        /// Blocks until the app quits or the user presses Ctrl+C.
        /// </summary>
        public static void RunUntilQuit()
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Quit();
            };
            Closed.Wait();
        }

        /// <summary>
        /// Prints one line of what the phone does.
        /// </summary>
        public static void Print(string text)
        {
            lock (Gate)
            {
                Out.WriteLine("[phone] " + text);
                Out.Flush();
            }
        }

        static MainLoop Loop => loop ?? throw new InvalidOperationException("The phone is not started: call Phone.Start().");

        static void Show(PhoneDialog dialog, Action<string> answer)
        {
            lock (Gate)
            {
                dialog.Answer = Answers.Count > 0 ? Answers.Dequeue() : dialog.Cancel;
                ShownDialogs.Add(dialog);
            }
            Print(dialog.ToString());
            DialogShown?.Invoke(dialog);
            BeginInvokeOnMainThread(() => answer(dialog.Answer));
        }

        /// <summary>
        /// Called on the main thread after each piece of work: finds the page now on top and shows it.
        /// </summary>
        internal static void AfterWork()
        {
            var chain = new List<Page>();
            var app = Application.Current;
            var page = app?.MainPage;
            if (page != null)
            {
                var modals = page.Navigation.ModalStack;
                if (modals.Count > 0)
                {
                    page = modals[modals.Count - 1];
                }
            }
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                if (page is FlyoutPage flyout)
                {
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                }
                else
                {
                    page = (page as IPageContainer<Page>)?.CurrentPage;
                }
            }
            var old = visibleChain;
            visibleChain = chain;
            for (var i = old.Count - 1; i >= 0; i--)
            {
                if (!chain.Contains(old[i]))
                {
                    old[i].SendDisappearing();
                }
            }
            foreach (var shown in chain)
            {
                shown.IsPlatformEnabled = true;
            }
            var top = chain.Count > 0 ? chain[chain.Count - 1] : null;
            if (top != VisiblePage)
            {
                VisiblePage = top;
                if (top != null)
                {
                    Print("shows " + top.GetType().FullName + (string.IsNullOrEmpty(top.Title) ? "" : " \"" + top.Title + "\""));
                    PageShown?.Invoke(top);
                }
            }
            foreach (var shown in chain)
            {
                shown.SendAppearing();
            }
        }

        internal static void Crash(Exception e)
        {
            lock (Gate)
            {
                Crashes.Add(e);
            }
            Print("the app threw: " + e);
        }
    }
}
