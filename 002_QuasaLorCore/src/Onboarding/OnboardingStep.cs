namespace QuasaLor.Core.Onboarding;

/// <summary>
/// Etapas do assistente de primeira execução, na ordem em que são exibidas.
/// </summary>
public enum OnboardingStep
{
    /// <summary>
    /// Values start at 1 and follow display order.
    /// </summary>
    Power = 1,
    Channels = 2,
    Permissions = 3,
    Preferences = 4,
    Offer = 5,
    Ready = 6
}
