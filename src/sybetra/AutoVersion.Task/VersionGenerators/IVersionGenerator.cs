/*
 * Contract for one version attempt: on true, both version and prerelease are non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace AutoVersion.Task
{
    interface IVersionGenerator
    {
        bool TryGetVersion([NotNullWhen(true)] out string? version, [NotNullWhen(true)] out string? prerelease);
    }
}
