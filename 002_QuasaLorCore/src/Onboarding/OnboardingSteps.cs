namespace QuasaLor.Core.Onboarding;

/// <summary>
/// A ordem dos passos do assistente, e aonde ele leva.
/// </summary>
/// <remarks>
/// O passo <see cref="OnboardingStep.Offer"/> só aparece quando ainda não há chave: com a chave
/// presente, o assistente pula dele direto para o fim, nos dois sentidos.
/// </remarks>
public static class OnboardingSteps
{
    /// <summary>Para onde avançar — <c>null</c> na última etapa.</summary>
    public static OnboardingStep? Next(this OnboardingStep step, bool hasKey) =>
        step switch
        {
            OnboardingStep.Preferences or OnboardingStep.Offer when hasKey => OnboardingStep.Ready,
            _ when step == OnboardingStep.Ready => null,
            _ => step + 1,
        };

    /// <summary>Para onde voltar — <c>null</c> na primeira etapa.</summary>
    public static OnboardingStep? Previous(this OnboardingStep step, bool hasKey) =>
        step switch
        {
            OnboardingStep.Power => null,
            OnboardingStep.Ready when hasKey => OnboardingStep.Preferences,
            _ => step - 1,
        };
}
