using System.Reflection;
using QuasaLor.Core;
using QuasaLor.Core.Licensing;

namespace QuasaLor.Platform.Licensing;

/// <summary>
/// Joins the licence pieces for a product. Each product names the public key it was shipped
/// with at build time:
///
///     &lt;AssemblyMetadata Include="QuasaLorLicensePublicKey" Value="&lt;hex&gt;" /&gt;
///
/// A product with no key, or an empty one, has licensing disabled.
///
/// The server address is read from the environment; without it
/// <see cref="LicenceClient.BaseUrl"/> falls back to its default.
/// </summary>
public static class LiveLicence
{
    /// <summary>
    /// The assembly metadata key the build writes the public key under; BuildKey matches it exactly
    /// and is case-sensitive.
    /// </summary>
    public const string PublicKeyMetadata = "QuasaLorLicensePublicKey";
    public const string PublicKeyVariable = "QUASALOR_LICENSE_PUBLIC_KEY";

    /// <summary>
    /// Null when the build names none.
    /// </summary>
    public static string? BuildKey(Assembly app) =>
        app.GetCustomAttributes<AssemblyMetadataAttribute>()
           .FirstOrDefault(a => a.Key == PublicKeyMetadata)?.Value;

    /// <summary>
    /// The controller a product's composition root constructs and hands to its home window —
    /// the one place the store, the client, the identity and the configuration get joined.
    /// Licensing is enabled only when the build names a public key.
    /// </summary>
    public static LicenceController Controller(Assembly app, Func<string> locale,
        LicenceStatus? forced = null, Action<string>? log = null)
    {
        // An empty version is sent as "dev", so a build without a version still gives the server a
        // value.
        var version = AppVersion.Of(app);
        var client = new LicenceClient(
            LicenceClient.BaseUrl(Environment.GetEnvironmentVariable("QUASALOR_ACTIVATION_URL")),
            locale, string.IsNullOrEmpty(version) ? "dev" : version, Environment.MachineName);
        // The key decides both the configuration and whether licensing is on, so a null or empty
        // key gives a disabled controller rather than an error.
        var key = BuildKey(app);
        return new LicenceController(
            LicenceConfiguration.From(key, compiledForRelease: !string.IsNullOrEmpty(key)),
            LicenceStore.Live(log),
            client,
            MachineIdentity.Live(),
            forced: forced, log: log);
    }
}
