// Stand-in for Godot's C# source generator (Godot.SourceGenerators): only its signal part.
// For each [Signal] public delegate void XEventHandler(...) in a partial class it adds
// SignalName.X (the string "X") and public event XEventHandler X, which EmitSignal invokes.
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Godot.SourceGenerators
{
    [Generator]
    public class SignalGenerator : IIncrementalGenerator
    {
        private const string Suffix = "EventHandler";

        /// <summary>
        /// A delegate name without the EventHandler suffix is not checked here: the cut drops the
        /// wrong characters, or throws when the name is shorter than the suffix, whereas Godot's
        /// generator reports a diagnostic.
        /// </summary>
        private static string Signal(INamedTypeSymbol handler) => handler.Name.Substring(0, handler.Name.Length - Suffix.Length);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var signals = context.SyntaxProvider.ForAttributeWithMetadataName("Godot.SignalAttribute",
                (node, _) => node is DelegateDeclarationSyntax,
                (syntax, _) => (INamedTypeSymbol)syntax.TargetSymbol);

            context.RegisterSourceOutput(signals.Collect(), (output, delegates) =>
            {
                foreach (var group in delegates.GroupBy(d => d.ContainingType, SymbolEqualityComparer.Default))
                {
                    var type = (INamedTypeSymbol)group.Key;
                    var source = new StringBuilder("#pragma warning disable CS0067\n");
                    if (!type.ContainingNamespace.IsGlobalNamespace)
                        source.AppendLine("namespace " + type.ContainingNamespace.ToDisplayString() + ";");
                    source.AppendLine("partial class " + type.Name + "\n{");
                    source.AppendLine("    public new class SignalName : " + type.BaseType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) + ".SignalName\n    {");
                    foreach (var handler in group)
                        source.AppendLine("        public static readonly global::Godot.StringName " + Signal(handler) + " = \"" + Signal(handler) + "\";");
                    source.AppendLine("    }");
                    foreach (var handler in group)
                        source.AppendLine("    public event " + handler.Name + " " + Signal(handler) + ";");
                    source.AppendLine("}");
                    output.AddSource(type.Name + "_Signals.g.cs", source.ToString());
                }
            });
        }
    }
}
