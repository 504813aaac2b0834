// Stand-in for the phone's screen and touch: a text shell. It starts the app on the manifest's page,
// then reads one command a line and prints the screen after each:
//   tap NAME | type NAME TEXT | select NAME INDEX | appbar TEXT | back | wait SECONDS
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Shell
{
    public static class PhoneShell
    {
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

        internal static TextReader Input { get; private set; }
        internal static TextWriter Output { get; private set; }

        public static void Run(Application app, TextReader input, TextWriter output)
        {
            Input = input;
            Output = output;
            MessagePrompt.Open = null;
            var frame = (PhoneApplicationFrame)app.RootVisual;
            XElement manifest = XamlReader.Open(app.GetType().Assembly, "WMAppManifest.xml");
            frame.Navigate(new Uri("/" + manifest.Descendants().First(task => task.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value, UriKind.Relative));
            Print(frame.Page);
            bool open = true;
            string line;
            while (open && (line = input.ReadLine()) != null)
            {
                try
                {
                    open = Do(frame, line.Trim().Split(' ', 3));
                }
                catch (Exception)
                {
                    output.WriteLine("cannot do: " + line);
                }
                if (open)
                {
                    Print(frame.Page);
                }
            }
            if (open)
            {
                frame.Page.OnNavigatedFrom(new NavigationEventArgs(null));
            }
            DispatcherTimer.Running.Clear();
            posted.Clear();
        }

        // Runs the action on the shell's UI thread, while it waits.
        internal static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        // False when the app closes.
        static bool Do(PhoneApplicationFrame frame, string[] command)
        {
            var seen = new List<UIElement>();
            Show(MessagePrompt.Open ?? (object)frame.Page, new List<string>(), seen);
            FrameworkElement target = seen.OfType<FrameworkElement>()
                .FirstOrDefault(element => command.Length > 1 && (element.Name == command[1] || (element as ContentControl)?.Content as string == command[1]));
            switch (command[0])
            {
                case "tap":
                    target.Touch();
                    break;
                case "type":
                    ((TextBox)target).Text = command.Length > 2 ? command[2] : "";
                    break;
                case "select":
                    ((Pivot)target).SelectedIndex = int.Parse(command[2]);
                    break;
                case "appbar":
                    frame.Page.ApplicationBar.Buttons.First(button => frame.Page.ApplicationBar.IsVisible && button.Text == command[1]).RaiseClick();
                    break;
                case "back":
                    return frame.GoBack();
                // The app's timers and posted actions run only inside this loop, so only while a
                // wait lasts, unlike the phone, whose UI thread runs them whenever it is idle.
                case "wait":
                    DateTime end = DateTime.UtcNow.AddSeconds(double.Parse(command[1], CultureInfo.InvariantCulture));
                    while (DateTime.UtcNow < end)
                    {
                        DispatcherTimer.RunDue();
                        Action action;
                        while (posted.TryDequeue(out action))
                        {
                            action();
                        }
                        Thread.Sleep(10);
                    }
                    break;
                default:
                    throw new ArgumentException(command[0]);
            }
            return true;
        }

        static void Print(PhoneApplicationPage page)
        {
            var lines = new List<string> { "== " + page.GetType().Name + " ==" };
            Show(page, lines, new List<UIElement>());
            if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
            {
                lines.Add("appbar: " + string.Join(" | ", page.ApplicationBar.Buttons.Select(button => button.Text)));
            }
            if (MessagePrompt.Open != null)
            {
                lines.Add("-- prompt " + MessagePrompt.Open.Title + " --");
                Show(MessagePrompt.Open, lines, new List<UIElement>());
            }
            Output.WriteLine(string.Join(Environment.NewLine, lines));
        }

        // Adds the visible elements under the element to the screen's lines and to those seen.
        static void Show(object element, List<string> lines, List<UIElement> seen)
        {
            var visible = element as UIElement;
            if (visible == null || visible.Visibility == Visibility.Collapsed)
            {
                return;
            }
            seen.Add(visible);
            switch (visible)
            {
                case TextBlock textBlock:
                    if (textBlock.Text != "")
                    {
                        lines.Add(textBlock.Text);
                    }
                    break;
                case TextBox textBox:
                    lines.Add(textBox.Name + ": [" + textBox.Text + "]");
                    break;
                case RadioButton radioButton:
                    lines.Add((radioButton.IsChecked == true ? "(o) " : "( ) ") + radioButton.Content);
                    break;
                case Button button:
                    lines.Add("[" + button.Content + "]");
                    break;
                case Rectangle rectangle:
                    if (rectangle.Name != null)
                    {
                        lines.Add("[" + rectangle.Name + "]");
                    }
                    break;
                case Panel panel:
                    panel.Children.ForEach(child => Show(child, lines, seen));
                    break;
                case Pivot pivot:
                    lines.Add(pivot.Title + ": " + string.Join(" ", pivot.Items.Cast<PivotItem>()
                        .Select((item, index) => index == pivot.SelectedIndex ? "<" + item.Header + ">" : item.Header)));
                    Show(pivot.Items[pivot.SelectedIndex], lines, seen);
                    break;
                case ItemsControl list:
                    foreach (object item in list.ItemsSource ?? list.Items)
                    {
                        lines.Add("- " + item);
                    }
                    break;
                case ContentControl control:
                    Show(control.Content, lines, seen);
                    break;
                case MessagePrompt prompt:
                    Show(prompt.Body, lines, seen);
                    prompt.ActionPopUpButtons.ForEach(button => Show(button, lines, seen));
                    break;
                default:
                    lines.Add("[" + visible.GetType().Name + "]");
                    break;
            }
        }
    }
}
