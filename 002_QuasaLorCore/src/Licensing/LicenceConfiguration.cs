namespace QuasaLor.Core.Licensing;

/// What a client shipped with — built once, passed down to whatever needs to verify or check in.
public sealed record LicenceConfiguration(byte[]? PublicKey, bool IsEnforced, string Product = "quasalor")
{
    /// The 32-byte public key a text holds, or <c>null</c> for a blank text or a key of another length.
    public static byte[]? ParsePublicKey(string? text) =>
        string.IsNullOrWhiteSpace(text) || LicenceWire.Bytes(text.Trim()) is not { Length: 32 } key
            ? null : key;

    /// Enforcement is a property of the binary: on when a key is present or a release build was asked for.
    public static LicenceConfiguration From(string? publicKey, bool compiledForRelease = false)
    {
        // A blank text, or one that does not decode to exactly 32 bytes, gives no key.
        var key = ParsePublicKey(publicKey);
        // A release build stays enforced even with no usable key, which leaves nothing to verify
        // answers with.
        return new LicenceConfiguration(key, key is not null || compiledForRelease);
    }
}
