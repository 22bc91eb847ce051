// Stand-in for Silverlight's XAML parser (Application.LoadComponent): builds the element tree of an
// embedded XAML page. Elements are found by their xmlns; an attribute naming a property of the stand-in
// type is set and one it lacks is skipped; events hook the page's methods; property elements,
// resources, StaticResource and Binding are read; a DataTemplate is kept as XAML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>Kept as XAML; an ItemsControl builds one copy per item.</summary>
    public class DataTemplate
    {
        internal XElement Element;
        internal object Component;
        internal List<object> Ancestors;

        /// <summary>
        /// Silverlight's LoadContent takes no arguments; this one also sets the copy's DataContext
        /// to the item and hands the copy to the parent.
        /// </summary>
        internal FrameworkElement LoadContent(object item, FrameworkElement parent)
        {
            var copy = (FrameworkElement)new PhoneStandIn.Xaml(Component, new Dictionary<string, object>()).Create(Element.Elements().First(), Ancestors);
            copy.DataContext = item;
            parent.Adopt(copy);
            return copy;
        }
    }
}

namespace PhoneStandIn
{
    internal class Xaml
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Shapes" };
        private static readonly object Skip = new object();

        private readonly object component;
        private readonly Dictionary<string, object> scope;

        internal Xaml(object component, Dictionary<string, object> scope)
        {
            this.component = component;
            this.scope = scope;
        }

        /// <summary>The embedded resource that a uri such as /PrivateCamera;component/LoginPage.xaml names.</summary>
        internal static Stream Open(Uri uri)
        {
            var name = uri.OriginalString.Replace("/PrivateCamera;component/", "").TrimStart('/');
            var stream = typeof(Xaml).Assembly.GetManifestResourceStream(name);
            if (stream == null) throw new IOException("No resource " + uri);
            return stream;
        }

        internal static string ClassOf(Uri uri)
        {
            return (string)XDocument.Load(Open(uri)).Root.Attribute(X + "Class");
        }

        internal static void Load(object component, Uri uri)
        {
            var scope = new Dictionary<string, object>();
            var element = component as FrameworkElement;
            if (element != null) element.NameScope = scope;
            new Xaml(component, scope).Fill(component, XDocument.Load(Open(uri)).Root, new List<object>());
        }

        internal object Create(XElement e, List<object> ancestors)
        {
            if (e.Name.LocalName == "DataTemplate") return new DataTemplate { Element = e, Component = component, Ancestors = ancestors };
            var type = TypeOf(e.Name.Namespace, e.Name.LocalName);
            if (type == null) throw new InvalidOperationException("The phone has no element " + e.Name);
            var obj = Activator.CreateInstance(type);
            Fill(obj, e, ancestors);
            return obj;
        }

        private void Fill(object obj, XElement e, List<object> ancestors)
        {
            ancestors = ancestors.Concat(new[] { obj }).ToList();
            var type = obj.GetType();
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = a.Name.LocalName;
                if (a.Name.Namespace == X || name == "Name")
                {
                    if (name == "Name") Register(obj, a.Value);
                    continue;
                }
                if (name.Contains('.'))
                {
                    var dp = Attached(a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace, name);
                    var value = dp == null ? Skip : Value(a.Value, dp.PropertyType, ancestors);
                    if (value != Skip) ((DependencyObject)obj).SetValue(dp, value);
                    continue;
                }
                var ev = type.GetEvent(name);
                if (ev != null)
                {
                    var method = component.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (method == null) throw new InvalidOperationException(component.GetType().Name + " has no method " + a.Value + " for " + name);
                    ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, component, method));
                    continue;
                }
                var property = type.GetProperty(name);
                // Silverlight's parser throws a XamlParseException for an attribute the type
                // lacks, where this loop just moves on to the next one.
                if (property == null || !property.CanWrite) continue;
                var v = Value(a.Value, property.PropertyType, ancestors);
                if (v is Binding) ((DependencyObject)obj).SetValue(new DependencyProperty(name, property.PropertyType), v);
                else if (v != Skip) property.SetValue(obj, v);
            }
            foreach (var child in e.Elements())
            {
                var name = child.Name.LocalName;
                if (!name.Contains('.'))
                {
                    // Child elements go to Children, Buttons or Content by property name alone,
                    // where Silverlight uses the type's ContentProperty attribute.
                    Add(obj, type.GetProperty("Children") ?? type.GetProperty("Buttons") ?? type.GetProperty("Content"), Create(child, ancestors), child);
                    continue;
                }
                var propertyName = name.Substring(name.IndexOf('.') + 1);
                var property = type.GetProperty(propertyName);
                var dp = property == null ? Attached(child.Name.Namespace, name) : null;
                if (property == null && dp == null) continue;
                foreach (var valueElement in child.Elements())
                {
                    var value = Create(valueElement, ancestors);
                    if (dp != null) ((DependencyObject)obj).SetValue(dp, value);
                    else Add(obj, property, value, valueElement);
                }
            }
        }

        /// <summary>Sets the property, or adds to it where it holds a list or a dictionary (by x:Key or x:Name).</summary>
        private static void Add(object obj, PropertyInfo property, object value, XElement e)
        {
            var current = property.GetValue(obj);
            if (current is IDictionary)
                ((IDictionary)current).Add((string)e.Attribute(X + "Key") ?? (string)e.Attribute(X + "Name"), value);
            else if (current is IList && !(value is string))
                ((IList)current).Add(value);
            else
                property.SetValue(obj, value);
        }

        private void Register(object obj, string name)
        {
            scope[name] = obj;
            var element = obj as FrameworkElement;
            if (element != null) element.Name = name;
        }

        private static Type TypeOf(XNamespace ns, string name)
        {
            var assembly = typeof(Xaml).Assembly;
            if (ns.NamespaceName.StartsWith("clr-namespace:"))
                return assembly.GetType(ns.NamespaceName.Substring(14).Split(';')[0] + "." + name);
            return DefaultNamespaces.Select(n => assembly.GetType(n + "." + name)).FirstOrDefault(t => t != null);
        }

        private static DependencyProperty Attached(XNamespace ns, string name)
        {
            var parts = name.Split('.');
            var owner = TypeOf(ns, parts[0]);
            var field = owner == null ? null : owner.GetField(parts[1] + "Property");
            return field == null ? null : (DependencyProperty)field.GetValue(null);
        }

        /// <summary>The attribute's value for a property of the type given, or Skip where it has none here.</summary>
        private object Value(string text, Type type, List<object> ancestors)
        {
            if (text.StartsWith("{StaticResource "))
            {
                var key = text.Substring(16, text.Length - 17).Trim();
                var dictionaries = ancestors.OfType<FrameworkElement>().Reverse().Select(f => f.Resources)
                    .Concat(new[] { Application.Current.Resources });
                var found = dictionaries.FirstOrDefault(d => d.ContainsKey(key));
                // A key found in no dictionary leaves the property unset here, where Silverlight
                // stops the load with a parse error.
                return found == null ? Skip : found[key];
            }
            if (text.StartsWith("{Binding"))
            {
                var binding = new Binding();
                foreach (var part in SplitTopLevel(text.Substring(8, text.Length - 9)))
                {
                    // Only a bare path, Path, Mode and Converter are read, and every mode other
                    // than TwoWay is treated alike; settings such as ElementName are ignored,
                    // unlike in Silverlight.
                    var kv = part.Split(new[] { '=' }, 2).Select(s => s.Trim()).ToArray();
                    if (kv.Length == 1) binding.Path = kv[0];
                    else if (kv[0] == "Path") binding.Path = kv[1];
                    else if (kv[0] == "Mode") binding.TwoWay = kv[1] == "TwoWay";
                    else if (kv[0] == "Converter") binding.Converter = Value(kv[1], typeof(IValueConverter), ancestors) as IValueConverter;
                }
                return binding;
            }
            try
            {
                return Converter.To(text, type);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is ArgumentException)
            {
                // A value that cannot be converted is dropped here, where Silverlight's parser
                // throws.
                return Skip;
            }
        }

        private static IEnumerable<string> SplitTopLevel(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    if (text.Substring(start, i - start).Trim() != "") yield return text.Substring(start, i - start);
                    start = i + 1;
                }
                else if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
            }
        }
    }
}
