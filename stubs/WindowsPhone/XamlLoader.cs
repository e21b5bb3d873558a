// Stand-in for Silverlight's XAML reader: builds a XAML file embedded in the app onto its component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // Where the default XAML namespace's types are.
        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows" };

        internal static XElement Read(Assembly assembly, string path)
        {
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                return stream == null ? null : XElement.Load(stream);
            }
        }

        internal static void Load(object component, XElement xaml)
        {
            FrameworkElement element = component as FrameworkElement;
            Fill(component, xaml, component, element == null ? new Dictionary<string, object>() : element.names);
        }

        private static void Fill(object target, XElement xaml, object root, Dictionary<string, object> names)
        {
            foreach (XAttribute attribute in xaml.Attributes())
            {
                SetAttribute(target, attribute, root, names);
            }

            foreach (XElement child in xaml.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains("."))
                {
                    // A property element fills that property; a list is added to.
                    PropertyInfo property = target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                    if (property == null)
                    {
                        continue;
                    }
                    foreach (XElement item in child.Elements())
                    {
                        object value = Create(item, root, names);
                        if (value == null)
                        {
                            continue;
                        }
                        IList list = property.GetValue(target) as IList;
                        if (list != null)
                        {
                            list.Add(value);
                        }
                        else
                        {
                            property.SetValue(target, value);
                        }
                    }
                    continue;
                }

                object created = Create(child, root, names);
                if (created == null)
                {
                    continue;
                }
                if (target is Panel)
                {
                    ((Panel)target).Children.Add((UIElement)created);
                }
                else if (target is ApplicationBar)
                {
                    ((ApplicationBar)target).Buttons.Add(created);
                }
                else
                {
                    PropertyInfo content = target.GetType().GetProperty("Content");
                    if (content != null)
                    {
                        content.SetValue(target, created);
                    }
                }
            }
        }

        private static void SetAttribute(object target, XAttribute attribute, object root, Dictionary<string, object> names)
        {
            string name = attribute.Name.LocalName;
            string value = attribute.Value;
            FrameworkElement element = target as FrameworkElement;
            if (attribute.Name == X + "Name")
            {
                names[value] = target;
                if (element != null)
                {
                    element.Name = value;
                }
                return;
            }
            // Namespace declarations, x:Class, attached properties and resources are not read.
            if (attribute.Name.Namespace != XNamespace.None || name.Contains(".") || value.StartsWith("{StaticResource"))
            {
                return;
            }

            EventInfo eventInfo = target.GetType().GetEvent(name);
            if (eventInfo != null)
            {
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, value));
                return;
            }
            if (value.StartsWith("{Binding") && element != null)
            {
                // The binding is only recorded and the property itself stays unset. It is read
                // from the data context only when the screen is drawn, whereas Silverlight sets
                // the property from its source and keeps it updated.
                element.bindings[name] = value.Substring("{Binding".Length).TrimEnd('}').Trim();
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            // An attribute naming no writable property is dropped silently here, where
            // Silverlight's XAML parser throws a XamlParseException.
            if (property == null || !property.CanWrite)
            {
                return;
            }
            // Only enums, Uri, string and primitive types are set. Values of any other type, such
            // as brushes, thicknesses or image sources, are dropped, where Silverlight converts
            // them with type converters.
            Type type = property.PropertyType;
            if (type.IsEnum)
            {
                property.SetValue(target, Enum.Parse(type, value));
            }
            else if (type == typeof(Uri))
            {
                property.SetValue(target, new Uri(value, UriKind.RelativeOrAbsolute));
            }
            else if (type == typeof(string) || type.IsPrimitive)
            {
                property.SetValue(target, Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            }
        }

        // Creates an element whose type the platform or the app holds; null for any other.
        private static object Create(XElement xaml, object root, Dictionary<string, object> names)
        {
            string xmlns = xaml.Name.NamespaceName;
            string[] namespaces = xmlns.StartsWith("clr-namespace:")
                ? new[] { xmlns.Substring("clr-namespace:".Length).Split(';')[0] }
                : PresentationNamespaces;
            foreach (string ns in namespaces)
            {
                string typeName = ns + "." + xaml.Name.LocalName;
                Type type = typeof(XamlLoader).Assembly.GetType(typeName) ?? root.GetType().Assembly.GetType(typeName);
                if (type != null)
                {
                    object created = Activator.CreateInstance(type);
                    Fill(created, xaml, root, names);
                    return created;
                }
            }
            // An element of unknown type is left out with all its content, where Silverlight's
            // XAML parser throws.
            return null;
        }
    }
}
