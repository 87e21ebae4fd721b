// Stand-in for MAUI's XAML compiler (MAUI can't be had here). For each .xaml with x:Class it generates
// InitializeComponent() and a field per x:Name, typed by its element; every .xaml is registered with the
// run-time loader in stubs/Microsoft.Maui.Controls, which builds the page from it.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace Microsoft.Maui.Controls.SourceGen
{
	[Generator]
	public class XamlGenerator : IIncrementalGenerator
	{
		const string XNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
		static readonly Dictionary<string, string> ClrNamespaces = new Dictionary<string, string>
		{
			["http://schemas.microsoft.com/dotnet/2021/maui"] = "Microsoft.Maui.Controls",
			["http://schemas.microsoft.com/dotnet/2022/maui/toolkit"] = "CommunityToolkit.Maui.Views",
		};

		public void Initialize(IncrementalGeneratorInitializationContext context)
		{
			var files = context.AdditionalTextsProvider
				.Where(file => file.Path.EndsWith(".xaml"))
				.Select((file, token) => (Path: file.Path.Replace('\\', '/'), Text: file.GetText(token).ToString()));
			context.RegisterSourceOutput(files.Collect(), (output, all) =>
			{
				var register = new StringBuilder("internal static class XamlFiles\n{\n\t[global::System.Runtime.CompilerServices.ModuleInitializer]\n\tinternal static void Register()\n\t{\n");
				foreach (var file in all)
				{
					register.Append("\t\tglobal::Microsoft.Maui.Controls.Xaml.XamlLoader.Register(").Append(Literal(file.Path)).Append(", ").Append(Literal(file.Text)).Append(");\n");
					XElement root = XDocument.Parse(file.Text).Root;
					string className = root.Attribute(XName.Get("Class", XNamespace))?.Value;
					if (className != null)
						output.AddSource(className + ".g.cs", PartialClass(className, file.Path, root));
				}
				output.AddSource("XamlFiles.g.cs", register.Append("\t}\n}\n").ToString());
			});
		}

		static string PartialClass(string className, string path, XElement root)
		{
			int dot = className.LastIndexOf('.');
			var fields = new StringBuilder();
			var assignments = new StringBuilder();
			foreach (XElement element in root.DescendantsAndSelf().Where(e => e != root && e.Attribute(XName.Get("Name", XNamespace)) != null))
			{
				string name = element.Attribute(XName.Get("Name", XNamespace)).Value;
				string ns = element.Name.NamespaceName;
				// Only the MAUI and toolkit XML namespaces and clr-namespace ones resolve to a
				// type here, while MAUI's generator also maps namespaces declared with
				// XmlnsDefinition.
				string type = "global::" + (ClrNamespaces.TryGetValue(ns, out string clr) ? clr : ns.Substring("clr-namespace:".Length).Split(';')[0]) + "." + element.Name.LocalName;
				// Each generated field is private whatever x:FieldModifier says, unlike MAUI's
				// generator, which honours that attribute.
				fields.Append("\tprivate ").Append(type).Append(' ').Append(name).Append(";\n");
				assignments.Append("\t\t").Append(name).Append(" = (").Append(type).Append(")names[").Append(Literal(name)).Append("];\n");
			}
			return "namespace " + className.Substring(0, dot) + ";\n\npartial class " + className.Substring(dot + 1) + "\n{\n" + fields
				+ "\n\tprivate void InitializeComponent()\n\t{\n\t\tvar names = global::Microsoft.Maui.Controls.Xaml.XamlLoader.Load(this, " + Literal(path) + ");\n"
				+ assignments + "\t}\n}\n";
		}

		static string Literal(string text) => "@\"" + text.Replace("\"", "\"\"") + "\"";
	}
}
