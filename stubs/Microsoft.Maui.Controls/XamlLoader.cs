// Stand-in for MAUI's XAML inflater (MAUI can't be had here): loads a page's XAML at run time into the
// stand-in's objects. The source generator in stubs/Microsoft.Maui.Controls.SourceGen registers each .xaml
// file and calls Load from InitializeComponent. {Binding} has no binding context here and sets nothing.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
	public static class XamlLoader
	{
		const string MauiNamespace = "http://schemas.microsoft.com/dotnet/2021/maui";
		const string ToolkitNamespace = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
		const string XNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
		static readonly string[] MauiClrNamespaces = { "Microsoft.Maui.Controls", "Microsoft.Maui", "Microsoft.Maui.Graphics" };
		/// <summary>
		/// Named font sizes map to one fixed table here, where MAUI picks values that depend on the
		/// platform.
		/// </summary>
		static readonly Dictionary<string, double> NamedFontSizes = new Dictionary<string, double>
		{
			["Default"] = 14, ["Micro"] = 10, ["Small"] = 12, ["Medium"] = 16, ["Large"] = 20, ["Title"] = 24
		};
		static readonly Dictionary<string, string> Files = new Dictionary<string, string>();
		static readonly object Unset = new object();

		class Context
		{
			public object Root;
			public Dictionary<string, object> Names = new Dictionary<string, object>();
			public List<ResourceDictionary> Dictionaries = new List<ResourceDictionary>();
		}

		public static void Register(string path, string xaml) => Files[path.Replace('\\', '/')] = xaml;

		public static Dictionary<string, object> Load(object root, string path)
		{
			var context = new Context { Root = root };
			Fill(root, XDocument.Parse(Files[path.Replace('\\', '/')]).Root, context);
			if (root is Element element)
				element.NameScope = context.Names;
			return context.Names;
		}

		internal static void LoadSource(ResourceDictionary dictionary, string source)
		{
			// The file is found by path suffix among all registered files, so the first match wins
			// when two files share a name; MAUI resolves Source relative to the XAML that declares
			// it.
			string path = Files.Keys.First(key => key.EndsWith("/" + source.TrimStart('/')));
			Fill(dictionary, XDocument.Parse(Files[path]).Root, new Context { Root = dictionary });
		}

		static void Fill(object target, XElement element, Context context)
		{
			Type type = target.GetType();
			foreach (XAttribute attribute in element.Attributes())
			{
				string name = attribute.Name.LocalName;
				if (attribute.IsNamespaceDeclaration)
					continue;
				if (attribute.Name.Namespace == XNamespace)
				{
					if (name == "Name")
						context.Names[attribute.Value] = target;
					continue;
				}
				if (name.Contains('.'))
				{
					string[] parts = name.Split('.');
					MethodInfo setter = ResolveType(element.GetDefaultNamespace().NamespaceName, parts[0]).GetMethod("Set" + parts[1]);
					object value = Convert(attribute.Value, setter.GetParameters()[1].ParameterType, context);
					setter.Invoke(null, new[] { target, value });
					continue;
				}
				EventInfo eventInfo = type.GetEvent(name);
				if (eventInfo != null)
				{
					MethodInfo handler = context.Root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, context.Root, handler));
					continue;
				}
				PropertyInfo property = type.GetProperty(name);
				// An attribute that names no property or event fails here with a
				// NullReferenceException, where MAUI reports a XAML parse error.
				object converted = Convert(attribute.Value, property.PropertyType, context);
				if (converted != Unset)
					property.SetValue(target, converted);
			}

			if (target is ResourceDictionary dictionary)
				context.Dictionaries.Add(dictionary);
			foreach (XElement child in element.Elements())
			{
				string name = child.Name.LocalName;
				if (name.Contains('.'))
				{
					PropertyInfo property = type.GetProperty(name.Substring(name.IndexOf('.') + 1));
					foreach (XElement item in child.Elements())
						AddOrSet(target, property, Create(item, context));
				}
				else if (target is ResourceDictionary resources)
				{
					object value = Create(child, context);
					// Styles, keyed or implicit, are only stored in the dictionary; nothing here
					// applies them to elements, unlike MAUI.
					string key = child.Attribute(XName.Get("Key", XNamespace))?.Value ?? (value as Style)?.TargetType.FullName;
					resources[key] = value;
				}
				else
				{
					PropertyInfo property = type.GetProperty(type.GetCustomAttribute<ContentPropertyAttribute>(true).Name);
					AddOrSet(target, property, Create(child, context));
				}
			}
			if (target is ResourceDictionary)
				context.Dictionaries.RemoveAt(context.Dictionaries.Count - 1);
		}

		// A collection property takes each child as an item; any other property is set to it.
		static void AddOrSet(object target, PropertyInfo property, object value)
		{
			if (property.GetValue(target) is IList list && !(value is IList))
				list.Add(value);
			else
				property.SetValue(target, value);
		}

		static object Create(XElement element, Context context)
		{
			if (element.Name.LocalName == "OnPlatform")
			{
				Type valueType = ResolveType(MauiNamespace, element.Attribute(XName.Get("TypeArguments", XNamespace)).Value);
				string platform = DeviceInfo.Platform.ToString();
				string value = element.Elements()
					.FirstOrDefault(on => on.Attribute("Platform").Value.Split(',').Select(p => p.Trim()).Contains(platform))?.Attribute("Value").Value
					?? element.Attribute("Default")?.Value;
				return value == null ? Activator.CreateInstance(valueType) : Convert(value, valueType, context);
			}
			Type type = ResolveType(element.Name.NamespaceName, element.Name.LocalName);
			if (!element.HasElements && element.Value.Trim() != "")
				return Convert(element.Value.Trim(), type, context);
			object created = Activator.CreateInstance(type);
			Fill(created, element, context);
			return created;
		}

		static Type ResolveType(string xmlNamespace, string name)
		{
			IEnumerable<string> clrNamespaces = xmlNamespace == MauiNamespace ? MauiClrNamespaces
				: xmlNamespace == ToolkitNamespace ? new[] { "CommunityToolkit.Maui.Views" }
				: new[] { xmlNamespace.Substring("clr-namespace:".Length).Split(';')[0] };
			return clrNamespaces
				.SelectMany(ns => AppDomain.CurrentDomain.GetAssemblies().Append(typeof(Color).Assembly).Select(assembly => assembly.GetType(ns + "." + name)))
				.First(type => type != null);
		}

		static object Convert(string text, Type type, Context context)
		{
			if (text.StartsWith("{"))
			{
				string[] markup = text.Trim('{', '}').Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				switch (markup[0])
				{
					case "StaticResource":
						return FindResource(markup[1], context);
					case "x:Static":
						string[] member = markup[1].Split('.');
						Type owner = ResolveType(MauiNamespace, member[0]);
						return (object)owner.GetProperty(member[1])?.GetValue(null) ?? owner.GetField(member[1]).GetValue(null);
					// Any other markup extension, such as DynamicResource or AppThemeBinding,
					// leaves the property unchanged here, where MAUI evaluates it.
					default:
						return Unset;
				}
			}
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string) || type == typeof(object))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(double) && NamedFontSizes.TryGetValue(text, out double size))
				return size;
			if (type == typeof(Color))
				return Color.Parse(text);
			if (type == typeof(Thickness))
			{
				double[] sizes = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				return sizes.Length == 1 ? new Thickness(sizes[0]) : sizes.Length == 2 ? new Thickness(sizes[0], sizes[1]) : new Thickness(sizes[0], sizes[1], sizes[2], sizes[3]);
			}
			if (type == typeof(LayoutOptions))
				return typeof(LayoutOptions).GetField(text).GetValue(null);
			if (type == typeof(GridLength))
				return ParseGridLength(text);
			if (type == typeof(RowDefinitionCollection))
			{
				var rows = new RowDefinitionCollection();
				rows.AddRange(text.Split(',').Select(s => new RowDefinition { Height = ParseGridLength(s) }));
				return rows;
			}
			if (type == typeof(ColumnDefinitionCollection))
			{
				var columns = new ColumnDefinitionCollection();
				columns.AddRange(text.Split(',').Select(s => new ColumnDefinition { Width = ParseGridLength(s) }));
				return columns;
			}
			if (type == typeof(ImageSource))
				return ImageSource.FromFile(text);
			if (type == typeof(Type))
				return ResolveType(MauiNamespace, text);
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		static GridLength ParseGridLength(string text)
		{
			text = text.Trim();
			if (text == "Auto")
				return GridLength.Auto;
			if (text.EndsWith("*"))
				return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
			return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
		}

		static object FindResource(string key, Context context)
		{
			// Lookup goes through the dictionaries being filled, innermost first, then the root's
			// Resources and then the application's; unlike MAUI, the Resources of the elements
			// between the node and the root are not searched.
			var dictionaries = Enumerable.Reverse(context.Dictionaries).ToList();
			if (context.Root is VisualElement element)
				dictionaries.Add(element.Resources);
			if (Application.Current != null)
				dictionaries.Add(Application.Current.Resources);
			foreach (ResourceDictionary dictionary in dictionaries)
				if (dictionary.Find(key, out object value))
					return value;
			throw new KeyNotFoundException("StaticResource not found: " + key);
		}
	}
}
