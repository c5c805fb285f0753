using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuasaLor.Core.Licensing;

/// What `QuasaLor.Core.Licensing.SignedReceipt.Payload` carries, once parsed.
/// Updates are covered until `UpdatesUntil`.
public sealed record LicenceReceipt(
    string Key,
    string Email,
    string Machine,
    string Instance,
    string Product,
    DateTimeOffset IssuedAt,
    DateTimeOffset UpdatesUntil)
{
    /// Null when the bytes are not JSON of this shape.
    public static LicenceReceipt? Decode(byte[] payload)
    {
        // Every field is required; one missing or mistyped field rejects the whole receipt.
        var fields = LicenceWire.Fields(payload);
        if (fields is null) return null;
        if (LicenceWire.Text(fields, "key") is not { } storedKey) return null;
        if (LicenceWire.Text(fields, "email") is not { } storedEmail) return null;
        if (LicenceWire.Text(fields, "machine") is not { } storedMachine) return null;
        if (LicenceWire.Text(fields, "instance") is not { } storedInstance) return null;
        if (LicenceWire.Text(fields, "product") is not { } storedProduct) return null;
        if (LicenceWire.Moment(fields, "issuedAt") is not { } issued) return null;
        if (LicenceWire.Moment(fields, "updatesUntil") is not { } updates) return null;
        return new LicenceReceipt(storedKey, storedEmail, storedMachine, storedInstance, storedProduct, issued, updates);
    }

    /// Bytes for `QuasaLor.Core.Licensing.LicenceVerifier`, with member keys
    /// in sorted order.
    public byte[] Encode()
    {
        // Members are written in sorted order by hand; reordering these lines changes the bytes.
        using var stream = new MemoryStream();
        using (var json = new Utf8JsonWriter(stream, LicenceWire.Writer))
        {
            json.WriteStartObject();
            json.WriteString("email", Email);
            json.WriteString("instance", Instance);
            json.WriteString("issuedAt", LicenceWire.Date(IssuedAt));
            json.WriteString("key", Key);
            json.WriteString("machine", Machine);
            json.WriteString("product", Product);
            json.WriteString("updatesUntil", LicenceWire.Date(UpdatesUntil));
            json.WriteEndObject();
        }
        return stream.ToArray();
    }

    /// `Key` starred out, for a screen that shows a licence but no key.
    public string MaskedKey => LicenceKey.Masked(Key);

    /// True until the day updates stop being covered.
    public bool IncludesUpdates(DateTimeOffset date) => date < UpdatesUntil;
}

/// A receipt as the server signed it: the payload and its signature, both as
/// sent, nothing re-serialised to verify.
public sealed record SignedReceipt(string Payload, string Signature)
{
    /// What is stored as a receipt: the two strings, nothing else.
    public JsonObject ToJson() => new() { ["payload"] = Payload, ["signature"] = Signature };

    /// Null when either member is missing or not a string.
    public static SignedReceipt? FromJson(JsonNode? node) =>
        LicenceWire.Signed(node) is { } pair ? new SignedReceipt(pair.Item1, pair.Item2) : null;
}

/// What a verifier decided about a receipt or a trial pass: the value when it
/// checks out, otherwise the problem.
public readonly record struct Verified<T>(T? Value, LicenceProblem? Problem) where T : class;

/// Checks the Ed25519 signature on the verbatim payload bytes against a public
/// key, and reads the receipt out of them. Pure: no clock, no network, no store.
public static class LicenceVerifier
{
    /// The receipt behind a signed envelope, when its signature checks out against
    /// `publicKey` and it was minted for this `machine` and `product`. Anything
    /// else yields nothing, with a reason.
    public static Verified<LicenceReceipt> Verify(
        SignedReceipt signed,
        byte[] publicKey,
        string machine,
        string product = "quasalor")
    {
        // Verify the payload bytes as they were signed, then read the receipt
        // out of them.
        if (LicenceWire.Bytes(signed.Payload) is not { } payload || !IsSigned(payload, signed.Signature, publicKey))
        {
            // A payload that is not decodable counts as unsigned, not unreadable.
            return new Verified<LicenceReceipt>(null, LicenceProblem.NotSigned);
        }
        if (LicenceReceipt.Decode(payload) is not { } receipt)
        {
            return new Verified<LicenceReceipt>(null, LicenceProblem.Unreadable);
        }

        // A receipt for another product is refused.
        if (receipt.Product != product) return new Verified<LicenceReceipt>(null, LicenceProblem.OtherProduct);
        // An empty machine id never matches, even against a receipt carrying an empty machine.
        if (machine.Length == 0 || receipt.Machine != machine)
        {
            return new Verified<LicenceReceipt>(null, LicenceProblem.OtherMachine);
        }
        return new Verified<LicenceReceipt>(receipt, null);
    }

    /// True when `signature` is an Ed25519 signature over `payload`, by
    /// `publicKey`.
    internal static bool IsSigned(byte[] payload, string signature, byte[] publicKey)
    {
        // Wrong-length keys or signatures are refused before Ed25519 runs, so only well-formed
        // sizes reach it.
        if (publicKey.Length != Org.BouncyCastle.Math.EC.Rfc8032.Ed25519.PublicKeySize
            || LicenceWire.Bytes(signature) is not { } sig
            || sig.Length != Org.BouncyCastle.Math.EC.Rfc8032.Ed25519.SignatureSize)
        {
            return false;
        }

        return Org.BouncyCastle.Math.EC.Rfc8032.Ed25519.Verify(sig, 0, publicKey, 0, payload, 0, payload.Length);
    }
}

/// <summary>Why a signed receipt or trial pass was not accepted.</summary>
public enum LicenceProblem
{
    NotSigned,
    Unreadable,
    OtherProduct,
    OtherMachine,
}
