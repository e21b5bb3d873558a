// Stand-in for the phone itself: starts the app from its manifest on the UI thread, taps, goes back
// and draws the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone : IDisposable
    {
        private readonly Dispatcher dispatcher = Dispatcher.StartUIThread();
        private readonly string folder;
        private PhoneApplicationFrame frame;

        // Creates the app's Application class, raises Launching and navigates the app's frame
        // to the DefaultTask page of its manifest.
        public Phone(string appPath)
        {
            folder = Path.GetDirectoryName(Path.GetFullPath(appPath));
            Assembly assembly = Assembly.LoadFrom(appPath);
            string page = (string)XElement.Load(Path.Combine(folder, "Properties", "WMAppManifest.xml"))
                .Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage");
            Run(() =>
            {
                Application app = (Application)Activator.CreateInstance(
                    assembly.GetTypes().First(type => type.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current.OnLaunching();
                frame = (PhoneApplicationFrame)app.GetType().GetProperties()
                    .First(property => property.PropertyType == typeof(PhoneApplicationFrame)).GetValue(app);
                frame.Navigate(new Uri("/" + page, UriKind.Relative));
            });
        }

        // Null while the app runs; else why it ended.
        public string Ended
        {
            get
            {
                if (!dispatcher.Ended.Task.IsCompleted)
                {
                    return null;
                }
                Exception error = dispatcher.Ended.Task.Result;
                return error == null ? "The app has closed." : "The app has ended: " + error;
            }
        }

        // Whether an exception on the UI thread ended the app.
        internal bool Failed
        {
            get { return dispatcher.Ended.Task.IsCompleted && dispatcher.Ended.Task.Result != null; }
        }

        // Runs one command (tap NAME, back, show) and returns the screen after it.
        public string Command(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            switch (words[0])
            {
                case "tap":
                    return Run(() => Tap(words.Length > 1 ? words[1] : string.Empty));
                case "back":
                    return Run(Back);
                case "show":
                    return Show();
                default:
                    return "Commands: tap NAME, back, show, exit";
            }
        }

        public string Show()
        {
            return Run(Draw);
        }

        public void Dispose()
        {
            // This ends the UI thread without raising Closing or Deactivated, while on a real
            // phone leaving an app raises one of them.
            dispatcher.Shutdown(null);
        }

        private void Run(Action action)
        {
            Run(() =>
            {
                action();
                return null;
            });
        }

        // Runs on the UI thread; an exception there goes to the app's UnhandledException.
        private string Run(Func<string> action)
        {
            string result = null;
            TaskCompletionSource<bool> processed = new TaskCompletionSource<bool>();
            dispatcher.BeginInvoke(() => result = action());
            dispatcher.BeginInvoke(() => processed.SetResult(true));
            Task.WaitAny(processed.Task, dispatcher.Ended.Task);
            return Ended ?? result;
        }

        private string Tap(string name)
        {
            PhoneApplicationPage page = (PhoneApplicationPage)frame.Content;
            FrameworkElement target = Tree(page).FirstOrDefault(element => element.Name == name);
            // The tap goes straight to the first Button inside the named element, with no hit test
            // and no check of Visibility or of a parent's Visibility. A collapsed button can still
            // be tapped here, which a real touch cannot do.
            Button button = target == null ? null : Tree(target).OfType<Button>().FirstOrDefault();
            ApplicationBarIconButton barButton = page.ApplicationBar == null ? null
                : page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == name);
            if (button != null)
            {
                button.OnClick();
            }
            else if (barButton != null)
            {
                barButton.OnClick();
            }
            else
            {
                return "Nothing to tap named " + name + ".\n" + Draw();
            }
            return Draw();
        }

        // The phone's back button: the previous page, or on the first page, the app closes.
        private string Back()
        {
            if (frame.CanGoBack)
            {
                frame.GoBack();
                return Draw();
            }
            PhoneApplicationService.Current.OnClosing();
            dispatcher.Shutdown(null);
            return Ended;
        }

        private static IEnumerable<FrameworkElement> Tree(FrameworkElement element)
        {
            return new[] { element }.Concat(element.VisualChildren().SelectMany(Tree));
        }

        private string Draw()
        {
            PhoneApplicationPage page = (PhoneApplicationPage)frame.Content;
            StringBuilder screen = new StringBuilder("== " + page.GetType().Name + "\n");
            Draw(page, null, "", screen);
            if (page.ApplicationBar != null)
            {
                foreach (ApplicationBarIconButton button in page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>())
                {
                    screen.AppendLine("app bar [" + button.Text + "] " + Picture(button.IconUri));
                }
            }
            return screen.ToString().TrimEnd();
        }

        // Each visible element: text, pictures, the browser's document, named buttons and empty named panels.
        private void Draw(FrameworkElement element, object dataContext, string indent, StringBuilder screen)
        {
            if (element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            dataContext = element.DataContext ?? dataContext;
            object shown = null;
            if (element is TextBlock)
            {
                shown = element.GetShown("Text", dataContext);
            }
            else if (element is Image)
            {
                object source = element.GetShown("Source", dataContext);
                shown = source == null ? null : Picture(source);
            }
            else if (element is WebBrowser)
            {
                shown = ((WebBrowser)element).Document == null ? null : "browser: " + ((WebBrowser)element).Document;
            }
            else if (element is Panel && element.Name != null && ((Panel)element).Children.Count == 0)
            {
                shown = "(" + element.Name + ")";
            }
            if (!string.IsNullOrEmpty(shown as string))
            {
                screen.AppendLine(indent + shown);
            }
            if (element.Name != null && indent == "" && element.GetType().GetEvent("Click") != null)
            {
                screen.AppendLine("[" + element.Name + "]");
                indent = "  ";
            }
            foreach (FrameworkElement child in element.VisualChildren())
            {
                Draw(child, dataContext, indent, screen);
            }
        }

        // An image's source, marked when the app's output has no such file.
        private string Picture(object source)
        {
            string path = source.ToString().Replace('\\', '/').TrimStart('/');
            return "image " + path + (File.Exists(Path.Combine(folder, path)) ? "" : " (missing)");
        }
    }
}
