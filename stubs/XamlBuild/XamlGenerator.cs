// Stand-in for the Windows Phone SDK's XAML build step: for each .xaml with x:Class, a partial class
// with an internal field for each x:Name whose element type it finds, and InitializeComponent(),
// which loads the XAML embedded in the app onto the instance and fills each field with FindName.
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlBuild
{
    /// <summary>
    /// Builds, for each .xaml file with x:Class, a partial class with one internal field per x:Name
    /// and an InitializeComponent that loads the XAML once and fills the fields through FindName.
    /// An x:Name whose element type is in neither a clr-namespace mapping nor the presentation
    /// namespaces gets no field. The component URI holds only the file name, whereas the SDK's
    /// build keeps the file's folder within the project.
    /// </summary>
    [Generator]
    public class XamlGenerator : IIncrementalGenerator
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // Where the default XAML namespace's types are, as the platform's XAML reader looks for them.
        private static readonly string[] PresentationNamespaces = { "System.Windows.Controls", "System.Windows" };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider.Where(file => file.Path.EndsWith(".xaml"));
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider),
                (output, pair) => Generate(output, pair.Left, pair.Right));
        }

        private static void Generate(SourceProductionContext output, AdditionalText file, Compilation compilation)
        {
            XElement xaml = XElement.Parse(file.GetText(output.CancellationToken).ToString());
            string className = (string)xaml.Attribute(X + "Class");
            if (className == null)
            {
                return;
            }

            StringBuilder fields = new StringBuilder();
            StringBuilder finds = new StringBuilder();
            foreach (XElement element in xaml.DescendantsAndSelf())
            {
                string name = (string)element.Attribute(X + "Name");
                INamedTypeSymbol type = name == null ? null : FindType(element.Name, compilation);
                if (type == null)
                {
                    continue;
                }
                string typeName = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                fields.AppendLine($"        internal {typeName} {name};");
                finds.AppendLine($"            this.{name} = ({typeName})this.FindName(\"{name}\");");
            }

            int dot = className.LastIndexOf('.');
            string fileName = Path.GetFileName(file.Path);
            output.AddSource(fileName + ".g.cs", $@"namespace {className.Substring(0, dot)}
{{
    partial class {className.Substring(dot + 1)}
    {{
{fields}
        private bool _contentLoaded;

        public void InitializeComponent()
        {{
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            global::System.Windows.Application.LoadComponent(this, new global::System.Uri(""/{compilation.AssemblyName};component/{fileName}"", global::System.UriKind.Relative));
{finds}        }}
    }}
}}
");
        }

        private static INamedTypeSymbol FindType(XName name, Compilation compilation)
        {
            string xmlns = name.NamespaceName;
            string[] namespaces = xmlns.StartsWith("clr-namespace:")
                ? new[] { xmlns.Substring("clr-namespace:".Length).Split(';')[0] }
                : PresentationNamespaces;
            return namespaces.Select(ns => compilation.GetTypeByMetadataName(ns + "." + name.LocalName))
                .FirstOrDefault(type => type != null);
        }
    }
}
