// Stand-in for the Silverlight for Windows Phone elements that easyHeartRate uses: properties hold
// values and raise the events that the app handles; there is no layout and no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Application
    {
        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public Application()
        {
            Current = this;
            // Each new Application also drops the cached settings so that they are read again from
            // the store; Silverlight's Application has no such step.
            System.IO.IsolatedStorage.IsolatedStorageSettings.Reload();
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            new XamlReader(component).Load(resourceLocator);
        }
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        internal virtual void Touch()
        {
            ManipulationStarted?.Invoke(this, new ManipulationStartedEventArgs());
            ManipulationCompleted?.Invoke(this, new ManipulationCompletedEventArgs());
            Tap?.Invoke(this, new GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> names = new Dictionary<string, object>();

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public object DataContext { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object found;
            names.TryGetValue(name, out found);
            return found;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public static class MessageBox
    {
        // Prints the message; for OKCancel the answer, ok or cancel, is the next line of the shell's input.
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneShell.Output.WriteLine("message " + caption + ": " + messageBoxText + (button == MessageBoxButton.OKCancel ? " [ok/cancel]" : ""));
            if (button == MessageBoxButton.OKCancel && PhoneShell.Input.ReadLine()?.Trim() != "ok")
            {
                return MessageBoxResult.Cancel;
            }
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBox : FrameworkElement
    {
        string text = "";
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
                }
            }
        }
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }

        internal override void Touch()
        {
            base.Touch();
            RaiseClick();
        }
    }

    public class RadioButton : ContentControl
    {
        bool? isChecked = false;
        /// <summary>
        /// XamlReader fills the group from GroupName alone. Buttons without a GroupName therefore
        /// share one group across all panels of a page, while Silverlight groups such buttons by
        /// their parent panel. A button built in code has an empty group and unchecks no others.
        /// </summary>
        internal List<RadioButton> group = new List<RadioButton>();

        public string GroupName { get; set; }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                // A null value takes the else branch and raises Unchecked, where Silverlight
                // raises Indeterminate.
                if (value == true)
                {
                    foreach (RadioButton other in group)
                    {
                        if (other != this)
                        {
                            other.IsChecked = false;
                        }
                    }
                    Checked?.Invoke(this, new RoutedEventArgs());
                }
                else
                {
                    Unchecked?.Invoke(this, new RoutedEventArgs());
                }
            }
        }

        internal override void Touch()
        {
            base.Touch();
            IsChecked = true;
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class ItemsControl : FrameworkElement
    {
        public List<object> Items { get; } = new List<object>();
        /// <summary>
        /// Items and ItemsSource are independent here; Silverlight's ItemsControl shows ItemsSource
        /// when it is set and throws if Items is used at the same time.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
    }

    public class ListBox : ItemsControl
    {
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationDelta
    {
        public Point Translation { get; set; }
    }

    // A touch of the shell is a tap: the finger does not move.
    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; } = new ManipulationDelta();
    }
}

namespace System.Windows.Media
{
    public class CaptureSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class WriteableBitmap
    {
        public int[] Pixels { get; }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            Pixels = new int[pixelWidth * pixelHeight];
        }
    }
}

namespace System.Windows.Threading
{
    // Ticks on the shell's single UI thread, while the shell waits.
    public class DispatcherTimer
    {
        internal static readonly List<DispatcherTimer> Running = new List<DispatcherTimer>();
        DateTime due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            if (!Running.Contains(this))
            {
                Running.Add(this);
            }
        }

        public void Stop()
        {
            Running.Remove(this);
        }

        internal static void RunDue()
        {
            foreach (DispatcherTimer timer in Running.ToArray())
            {
                if (Running.Contains(timer) && DateTime.UtcNow >= timer.due)
                {
                    timer.due = DateTime.UtcNow + timer.Interval;
                    timer.Tick?.Invoke(timer, EventArgs.Empty);
                }
            }
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public Uri Uri { get; }

        internal NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        internal Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        public void Navigate(Uri source)
        {
            frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}

namespace System.Windows.Automation.Provider
{
    public interface IInvokeProvider
    {
        void Invoke();
    }
}

namespace System.Windows.Automation.Peers
{
    public class ButtonAutomationPeer : System.Windows.Automation.Provider.IInvokeProvider
    {
        readonly System.Windows.Controls.Button owner;

        public ButtonAutomationPeer(System.Windows.Controls.Button owner)
        {
            this.owner = owner;
        }

        public void Invoke()
        {
            owner.RaiseClick();
        }
    }
}
