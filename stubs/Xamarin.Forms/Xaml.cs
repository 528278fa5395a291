// Stand-in for Xamarin.Forms' XAML loader: builds a page's views from its embedded .xaml.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip, Compile }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }

    public static class Extensions
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var assembly = callingType.Assembly;
            string resource = assembly.GetManifestResourceNames().Single(n => n.EndsWith("." + callingType.Name + ".xaml"));
            using (var stream = assembly.GetManifestResourceStream(resource))
                Fill(view, XElement.Load(stream), view);
            return view;
        }

        static object Create(XElement element, object root)
        {
            var type = typeof(View).Assembly.GetType("Xamarin.Forms." + element.Name.LocalName)
                ?? throw new InvalidOperationException("Unknown XAML element " + element.Name.LocalName);
            var created = Activator.CreateInstance(type);
            Fill(created, element, root);
            return created;
        }

        static void Fill(object target, XElement element, object root)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.IsNamespaceDeclaration || (attribute.Name.Namespace != XNamespace.None && attribute.Name.Namespace != X) || name == "Class")
                    continue;
                if (attribute.Name.Namespace == X && name == "Name")
                    root.GetType().GetField(attribute.Value, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(root, target);
                else if (name.Contains("."))
                {
                    var parts = name.Split('.');
                    var setter = typeof(View).Assembly.GetType("Xamarin.Forms." + parts[0])?.GetMethod("Set" + parts[1])
                        ?? throw new InvalidOperationException("Unknown XAML attribute " + name);
                    setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType) });
                }
                else
                {
                    var property = type.GetProperty(name) ?? throw new InvalidOperationException($"Unknown XAML attribute {name} on {type.Name}");
                    property.SetValue(target, Convert(attribute.Value, property.PropertyType));
                }
            }
            foreach (var child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains("."))
                {
                    var property = type.GetProperty(name.Substring(name.IndexOf('.') + 1));
                    if (property.GetValue(target) is IList list)
                        foreach (var item in child.Elements())
                            list.Add(Create(item, root));
                    else
                        property.SetValue(target, Create(child.Elements().Single(), root));
                }
                else if (type.GetProperty("Children")?.GetValue(target) is IList children)
                    children.Add(Create(child, root));
                else
                    type.GetProperty("Content").SetValue(target, Create(child, root));
            }
        }

        static object Convert(string text, Type type)
        {
            var invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string))
                return text;
            if (type == typeof(double))
                return double.TryParse(text, NumberStyles.Float, invariant, out double number)
                    ? number
                    : Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), text), typeof(View));
            if (type == typeof(int))
                return int.Parse(text, invariant);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(GridLength))
                return text == "Auto" ? GridLength.Auto
                    : text.EndsWith("*") ? new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), invariant), GridUnitType.Star)
                    : new GridLength(double.Parse(text, invariant), GridUnitType.Absolute);
            if (type == typeof(Thickness))
            {
                var sides = text.Split(',').Select(side => double.Parse(side, invariant)).ToArray();
                return sides.Length == 1 ? new Thickness(sides[0]) : new Thickness(sides[0], sides[1]);
            }
            return type.GetField(text, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                ?? throw new InvalidOperationException($"Cannot read '{text}' as {type.Name}");
        }
    }
}
