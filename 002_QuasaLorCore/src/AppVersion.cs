/*
 * Reports an assembly's version, preferring its informational version.
 */
using System.Reflection;

namespace QuasaLor.Core;

public static class AppVersion
{
    public static string Of(Assembly? app)
    {
        // Everything after '+' is dropped: 1.2.3+abc becomes 1.2.3.
        return app?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
            ?? app?.GetName().Version?.ToString(3) ?? "";
    }
}
