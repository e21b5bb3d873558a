// Stand-in for Silverlight's System.Windows on the phone: the application, the element tree and its
// UI thread, with only the members that the app and its XAML use.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        /// <summary>
        /// Setting RootVisual shows nothing in this stub, while Silverlight makes it the root of
        /// what is on screen.
        /// </summary>
        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.IndexOf(";component/") + ";component/".Length);
            XamlLoader.Load(component, XamlLoader.Read(component.GetType().Assembly, path));
        }

        // Returns whether a handler of UnhandledException marked the exception handled.
        internal bool Report(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(exception);
            if (UnhandledException != null)
            {
                UnhandledException(this, e);
            }
            return e.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }

        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get; } = Dispatcher.current;
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();
        internal readonly Dictionary<string, string> bindings = new Dictionary<string, string>();

        public string Name { get; set; }
        public object Tag { get; set; }
        public object DataContext { get; set; }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object element;
            return names.TryGetValue(name, out element) ? element : null;
        }

        // The property's value, or for a {Binding Path}, that property of the data context.
        internal object GetShown(string property, object dataContext)
        {
            string path;
            if (!bindings.TryGetValue(property, out path))
            {
                return GetType().GetProperty(property).GetValue(this);
            }
            return dataContext == null ? null : dataContext.GetType().GetProperty(path)?.GetValue(dataContext);
        }

        internal virtual IEnumerable<FrameworkElement> VisualChildren()
        {
            return Enumerable.Empty<FrameworkElement>();
        }

        // Raises Loaded on this element and the elements in it.
        internal void OnLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, new RoutedEventArgs());
            }
            foreach (FrameworkElement child in VisualChildren().ToList())
            {
                child.OnLoaded();
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        /// <summary>
        /// This has no effect in this stub, while on the phone it turns on the frame-rate counters.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Threading
{
    // One UI thread runs this queue; its SynchronizationContext posts to it.
    public class Dispatcher
    {
        [ThreadStatic]
        internal static Dispatcher current;

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        // Completes when the UI thread stops: with the exception that ended the app, or null.
        internal readonly TaskCompletionSource<Exception> Ended = new TaskCompletionSource<Exception>();

        /// <summary>
        /// This returns nothing, while Silverlight's BeginInvoke returns a DispatcherOperation. An
        /// action given after Shutdown is dropped.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            try
            {
                queue.Add(a);
            }
            catch (InvalidOperationException)
            {
                // The app has ended.
            }
        }

        internal static Dispatcher StartUIThread()
        {
            Dispatcher dispatcher = new Dispatcher();
            new Thread(dispatcher.Run) { IsBackground = true, Name = "UI" }.Start();
            return dispatcher;
        }

        internal void Shutdown(Exception exception)
        {
            queue.CompleteAdding();
            Ended.TrySetResult(exception);
        }

        private void Run()
        {
            current = this;
            SynchronizationContext.SetSynchronizationContext(new UIContext(this));
            foreach (Action a in queue.GetConsumingEnumerable())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    if (Application.Current == null || !Application.Current.Report(e))
                    {
                        Shutdown(e);
                    }
                }
            }
        }

        private class UIContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher;

            public UIContext(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// This has no members here, unlike Silverlight's Storyboard with Begin, Stop and Children.
    /// </summary>
    public class Storyboard
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
    }
}
