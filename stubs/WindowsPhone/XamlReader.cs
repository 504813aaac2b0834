// Stand-in for the phone's XAML loading (Application.LoadComponent): builds the elements of a XAML
// resource under its component, registers x:Name and hooks the component's event handlers.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlReader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes" };

        readonly object component;
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        readonly List<RadioButton> radioButtons = new List<RadioButton>();

        internal XamlReader(object component)
        {
            this.component = component;
        }

        internal static XElement Open(Assembly assembly, string path)
        {
            return XDocument.Load(assembly.GetManifestResourceStream(path)).Root;
        }

        // resourceLocator: "/Assembly;component/Path.xaml"
        internal void Load(Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            Fill(component, Open(component.GetType().Assembly, path.Substring(path.IndexOf(";component/") + 11)));
            foreach (var group in radioButtons.GroupBy(radioButton => radioButton.GroupName))
            {
                foreach (RadioButton radioButton in group)
                {
                    radioButton.group = group.ToList();
                }
            }
            if (component is FrameworkElement root)
            {
                root.names = names;
            }
        }

        object Build(XElement element)
        {
            string ns = element.Name.NamespaceName;
            string[] namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => namespaces.Select(name => assembly.GetType(name + "." + element.Name.LocalName)))
                .First(found => found != null);
            object built = Activator.CreateInstance(type);
            Fill(built, element);
            if (built is RadioButton radioButton)
            {
                radioButtons.Add(radioButton);
            }
            return built;
        }

        void Fill(object target, XElement element)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name")
                {
                    names[attribute.Value] = target;
                    type.GetProperty("Name")?.SetValue(target, attribute.Value);
                }
                // Attributes in a namespace, such as x:Class and x:Name, are skipped. So are
                // markup extensions in braces, so a {Binding} or {StaticResource} leaves the
                // property at its default, where the phone's XAML loader resolves them.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || attribute.Value.StartsWith("{"))
                {
                    continue;
                }
                EventInfo eventInfo = type.GetEvent(name);
                PropertyInfo property = type.GetProperty(name);
                if (eventInfo != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, handler));
                }
                else if (property != null)
                {
                    Type valueType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    // Values are converted with Convert.ChangeType in the invariant culture rather
                    // than with XAML type converters, so Width="Auto" is not understood here as it
                    // is by the phone's loader.
                    property.SetValue(target, valueType.IsEnum ? Enum.Parse(valueType, attribute.Value)
                        : valueType == typeof(object) ? attribute.Value
                        : Convert.ChangeType(attribute.Value, valueType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    // A property element such as PhoneApplicationPage.ApplicationBar; one with no member is skipped.
                    type.GetProperty(name.Substring(name.IndexOf('.') + 1))?.SetValue(target, Build(child.Elements().First()));
                    continue;
                }
                PropertyInfo items = type.GetProperty("Children") ?? type.GetProperty("Items") ?? type.GetProperty("Buttons");
                if (items != null)
                {
                    ((IList)items.GetValue(target)).Add(Build(child));
                }
                else
                {
                    type.GetProperty("Content").SetValue(target, Build(child));
                }
            }
        }
    }
}
