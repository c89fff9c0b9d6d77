namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that the compiler can embed an attribute in using this file.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {

    }
}
