// Stand-in for Photon Fusion's weaver (a build step of the networking library), for RPCs that name their target player
// ([RpcTarget]): each call to such an RPC goes through Fusion.NetworkBehaviour.InvokeTargetedRpc, which runs it on that
// player's runner. Written from the game's calls; not the real weaver.
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

[Generator]
public sealed class RpcTargetWeaver : IIncrementalGenerator
{
    static readonly SymbolDisplayFormat Full = SymbolDisplayFormat.FullyQualifiedFormat;

    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var calls = context.SyntaxProvider.CreateSyntaxProvider((node, _) => node is InvocationExpressionSyntax, (ctx, _) => Intercept(ctx))
            .Where(code => code != null);
        context.RegisterSourceOutput(calls.Collect(), (output, all) =>
        {
            var code = new StringBuilder("namespace System.Runtime.CompilerServices\n{\n    [global::System.AttributeUsage(global::System.AttributeTargets.Method, AllowMultiple = true)]\n"
                + "    file sealed class InterceptsLocationAttribute(int version, string data) : global::System.Attribute { }\n}\n\n"
                + "namespace Fusion.Weaver\n{\n    static file class TargetedRpcs\n    {\n");
            for (int i = 0; i < all.Length; i++)
            {
                code.Append(all[i].Replace("#", i.ToString()));
            }
            output.AddSource("TargetedRpcs.g.cs", code.Append("    }\n}\n").ToString());
        });
    }

    // An instance RPC ([Rpc]) with a [RpcTarget] player and plain parameters: the interceptor of this call.
    static string Intercept(GeneratorSyntaxContext ctx)
    {
        var call = (InvocationExpressionSyntax)ctx.Node;
        if (ctx.SemanticModel.GetSymbolInfo(call).Symbol is not IMethodSymbol rpc || rpc.IsStatic || rpc.IsGenericMethod || rpc.ContainingType.IsGenericType
            || !rpc.GetAttributes().Any(a => a.AttributeClass?.Name == "RpcAttribute") || rpc.Parameters.Any(p => p.RefKind != RefKind.None))
        {
            return null;
        }
        int target = rpc.Parameters.IndexOf(rpc.Parameters.FirstOrDefault(p => p.Type.Name == "PlayerRef" && p.GetAttributes().Any(a => a.AttributeClass?.Name == "RpcTargetAttribute")));
        var location = target < 0 ? null : ctx.SemanticModel.GetInterceptableLocation(call);
        if (location == null)
        {
            return null;
        }
        var type = rpc.ContainingType.ToDisplayString(Full);
        var parameters = string.Concat(rpc.Parameters.Select((p, i) => $", {p.Type.ToDisplayString(Full)} a{i}"));
        var arguments = string.Concat(rpc.Parameters.Select((p, i) => $", a{i}"));
        // A private RPC is reached through an accessor.
        var body = rpc.DeclaredAccessibility == Accessibility.Private ? $"Rpc#(self{arguments})" : $"self.{rpc.Name}({arguments.TrimStart(',', ' ')})";
        var accessor = rpc.DeclaredAccessibility != Accessibility.Private ? ""
            : $"        [global::System.Runtime.CompilerServices.UnsafeAccessor(global::System.Runtime.CompilerServices.UnsafeAccessorKind.Method, Name = \"{rpc.Name}\")]\n"
            + $"        static extern void Rpc#({type} self{parameters});\n";
        return accessor + $"        {location.GetInterceptsLocationAttributeSyntax()}\n"
            + $"        public static void Call#(this {type} self{parameters}) => global::Fusion.SimulationBehaviour.InvokeTargetedRpc(self, a{target}, () => {body});\n";
    }
}
