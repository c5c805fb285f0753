/*
 * Checks the text shown for a failed licence request. A refusal shows the server's own reason when
 * it has one; every other case uses the app's English wording.
 */
using QuasaLor.App.Shell;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;

namespace QuasaLor.Tests;

public class LicenceTextTests
{
    /// <summary>
    /// One expected text, shared by a refusal with no reason and a bad answer, because both read
    /// the same.
    /// </summary>
    private const string BadAnswer = "The license server gave an unexpected answer. Try again later.";

    [Fact]
    public void ARefusalShowsTheServersOwnReason()
    {
        L10n.Language = "en";

        Assert.Equal("This key was refunded.", LicenceText.Failure(new LicenceOutcome(LicenceFailure.Refused, "This key was refunded.")));
    }

    [Theory]
    // A refusal that came without a reason, and every answer that could not be trusted, read as a bad answer.
    [InlineData(LicenceFailure.Refused, null, BadAnswer)]
    [InlineData(LicenceFailure.BadAnswer, "Forged reason", BadAnswer)]
    [InlineData(LicenceFailure.Offline, null, "Can't reach the license server. Check your connection.")]
    [InlineData(LicenceFailure.KeyShape, null, "That doesn't look like a license key. Check it and try again.")]
    public void OtherFailuresUseTheAppsOwnWords(LicenceFailure failure, string? message, string text)
    {
        L10n.Language = "en";

        // The second case gives a message with a bad answer, and that message is dropped in favour
        // of the app's own text.
        Assert.Equal(text, LicenceText.Failure(new LicenceOutcome(failure, message)));
    }
}
