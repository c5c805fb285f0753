/*
 * Checks the onboarding step order through Next and Previous: when a key exists, the Offer step is
 * skipped in both directions, and Power and Ready return null at the two ends.
 */
using QuasaLor.Core.Onboarding;

namespace QuasaLor.Tests;

public class OnboardingTests
{
    [Fact]
    public void OfferIsSkippedBothWaysWhenAKeyExists()
    {
        Assert.Equal(OnboardingStep.Offer, OnboardingStep.Preferences.Next(hasKey: false));
        Assert.Equal(OnboardingStep.Ready, OnboardingStep.Preferences.Next(hasKey: true));
        Assert.Equal(OnboardingStep.Preferences, OnboardingStep.Ready.Previous(hasKey: true));
        Assert.Null(OnboardingStep.Ready.Next(hasKey: false));
        Assert.Null(OnboardingStep.Power.Previous(hasKey: false));
    }
}
