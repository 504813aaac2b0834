// Stand-in for the Windows Phone parts that easyHeartRate uses: pages and their frame, pivot, web
// browser, application bar, settings store, marketplace, microphone and Coding4Fun's MessagePrompt.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }

    // Navigate("/X.xaml?k=v") creates the page whose XAML is X.xaml; GoBack returns to the page before.
    public class PhoneApplicationFrame : FrameworkElement
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        internal PhoneApplicationPage Page { get; private set; }

        internal void Navigate(Uri source)
        {
            string[] parts = source.OriginalString.TrimStart('/').Split('?', 2);
            var assembly = Application.Current.GetType().Assembly;
            string type = XamlReader.Open(assembly, parts[0]).Attribute(XamlReader.X + "Class").Value;
            var next = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(type));
            next.NavigationService = new NavigationService { frame = this };
            next.NavigationContext = new NavigationContext();
            foreach (string pair in parts.Skip(1).SelectMany(query => query.Split('&')))
            {
                string[] keyValue = pair.Split('=', 2);
                next.NavigationContext.QueryString[keyValue[0]] = Uri.UnescapeDataString(keyValue.Last());
            }
            if (Page != null)
            {
                Page.OnNavigatedFrom(new NavigationEventArgs(source));
                backStack.Push(Page);
            }
            Show(next, source);
        }

        // Leaves the page; false when it was the first one, which closes the app.
        internal bool GoBack()
        {
            Page.OnNavigatedFrom(new NavigationEventArgs(null));
            if (backStack.Count == 0)
            {
                // The phone's frame throws InvalidOperationException from GoBack when there is no
                // page to return to; here the caller only gets false.
                return false;
            }
            Show(backStack.Pop(), null);
            return true;
        }

        void Show(PhoneApplicationPage page, Uri source)
        {
            Page = page;
            page.OnNavigatedTo(new NavigationEventArgs(source));
            page.RaiseLoaded();
        }
    }

    public class Pivot : ItemsControl
    {
        int selectedIndex;

        public object Title { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex != value)
                {
                    selectedIndex = value;
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
                }
            }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    // The phone has no internet here: every address is fetched from the server that PHONE_WEB names,
    // path and query kept, and Navigated tells the address it landed on after the redirects.
    public class WebBrowser : FrameworkElement
    {
        public event EventHandler<NavigationEventArgs> Navigated;

        public void Navigate(Uri uri)
        {
            var server = new Uri(Environment.GetEnvironmentVariable("PHONE_WEB"));
            // A failed request ends this background task with no event, whereas the phone's
            // WebBrowser raises NavigationFailed.
            Task.Run(async () =>
            {
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    var response = await client.GetAsync(new Uri(server, uri.PathAndQuery));
                    while (response.Headers.Location != null)
                    {
                        uri = new Uri(uri, response.Headers.Location);
                        response = await client.GetAsync(new Uri(server, uri.PathAndQuery));
                    }
                    PhoneShell.Post(() => Navigated?.Invoke(this, new NavigationEventArgs(uri)));
                }
            });
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        /// <summary>
        /// Only prints a line, while the phone's task opens the app's Marketplace page.
        /// </summary>
        public void Show()
        {
            PhoneShell.Output.WriteLine("marketplace: the app's page opened");
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // The marketplace licence of this stand-in is always a trial.
    public class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class Microphone
    {
        /// <summary>
        /// Only Default exists here: there is no Start, Stop, GetData or BufferReady, all of which
        /// the XNA Microphone has, so nothing is ever recorded.
        /// </summary>
        public static Microphone Default { get; } = new Microphone();
    }
}

namespace Coding4Fun.Phone.Controls
{
    // ActionPopUpButtons[0] is the prompt's own OK button: its click closes the prompt.
    public class MessagePrompt : FrameworkElement
    {
        internal static MessagePrompt Open;

        public string Title { get; set; }
        public object Body { get; set; }
        public List<Button> ActionPopUpButtons { get; } = new List<Button>();

        public MessagePrompt()
        {
            var ok = new Button { Content = "ok" };
            ok.Click += (sender, e) => Open = null;
            ActionPopUpButtons.Add(ok);
        }

        /// <summary>
        /// Only records this prompt as the open one; nothing is shown on screen, unlike
        /// Coding4Fun's prompt, which opens a popup.
        /// </summary>
        public void Show()
        {
            Open = this;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    // The app's settings, kept in the isolated store as the phone keeps them; a missing key throws.
    public class IsolatedStorageSettings
    {
        const string File = "__ApplicationSettings";
        static readonly object sync = new object();
        static IsolatedStorageSettings settings;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (sync)
                {
                    return settings ?? (settings = new IsolatedStorageSettings());
                }
            }
        }

        IsolatedStorageSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(File))
                {
                    using (var reader = new StreamReader(store.OpenFile(File, FileMode.Open)))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string[] entry = line.Split('\t', 3);
                            values[entry[0]] = Convert.ChangeType(entry[2], Type.GetType(entry[1]));
                        }
                    }
                }
            }
        }

        internal static void Reload()
        {
            settings = null;
        }

        public bool Contains(string key)
        {
            lock (sync)
            {
                return values.ContainsKey(key);
            }
        }

        public object this[string key]
        {
            get
            {
                lock (sync)
                {
                    return values[key];
                }
            }
            set
            {
                lock (sync)
                {
                    values[key] = value;
                    // Each assignment rewrites the whole file at once, whereas the phone saves
                    // ApplicationSettings on Save or when the app closes. Values are stored as
                    // text with their type name, so only a type that Convert.ChangeType can
                    // rebuild from a string comes back on the next load.
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    using (var writer = new StreamWriter(store.CreateFile(File)))
                    {
                        foreach (var entry in values)
                        {
                            writer.WriteLine(entry.Key + "\t" + entry.Value.GetType() + "\t" + entry.Value);
                        }
                    }
                }
            }
        }
    }
}
