// https://stackoverflow.com/questions/64749385/predefined-type-system-runtime-compilerservices-isexternalinit-is-not-defined
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Defining this type lets the compiler accept init-only setters where the framework lacks it.
    /// </summary>
    public class IsExternalInit {}
}
