namespace QuasaLor.Core.Licensing;

/// Checks a `QuasaLor.Core.Licensing.SignedTrialPass` the way
/// `QuasaLor.Core.Licensing.LicenceVerifier` checks a receipt, against the same
/// key and the same machine.
public static class TrialPassVerifier
{
    /// The pass behind a signed envelope, where its signature checks out against
    /// `publicKey` and it was minted for this `machine` and `product`. The same
    /// refusals a receipt gets, except that a payload which is not a trial pass
    /// is refused as well.
    public static Verified<TrialPass> Verify(
        SignedTrialPass signed,
        byte[] publicKey,
        string machine,
        string product = "quasalor")
    {
        if (LicenceWire.Bytes(signed.Payload) is not { } payload || !LicenceVerifier.IsSigned(payload, signed.Signature, publicKey))
        {
            return new Verified<TrialPass>(null, LicenceProblem.NotSigned);
        }
        // A pass of another kind signed by the same key is refused, so a receipt payload cannot
        // pass as a trial pass.
        if (TrialPass.Decode(payload) is not { } pass || pass.Kind != "trial")
        {
            return new Verified<TrialPass>(null, LicenceProblem.Unreadable);
        }
        if (pass.Product != product) return new Verified<TrialPass>(null, LicenceProblem.OtherProduct);
        if (machine.Length == 0 || pass.Machine != machine) return new Verified<TrialPass>(null, LicenceProblem.OtherMachine);
        return new Verified<TrialPass>(pass, null);
    }
}
