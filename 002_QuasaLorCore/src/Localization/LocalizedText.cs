namespace QuasaLor.Core.Localization;

/// <summary>
/// Um texto do catálogo.
/// </summary>
/// <remarks>
/// O caso comum é <see cref="Single"/>. O plural usa <see cref="Plural"/>. <see cref="Substitutions"/>
/// cobre o trecho que concorda com um número dentro de uma frase maior.
/// </remarks>
public sealed record LocalizedText(
    string? Single,
    IReadOnlyDictionary<string, string> Plural,
    IReadOnlyDictionary<string, PluralSubstitution>? Substitutions = null)
{
    /// <summary>
    /// Todas as formas que este texto pode assumir, incluindo as das substituições.
    /// </summary>
    public IEnumerable<string> AllForms => (Single is null ? Plural.Values : [Single])
        .Concat(Substitutions?.Values.SelectMany(substitution => substitution.Forms.Values) ?? []);
}

/// <summary>
/// Um <c>%#@</c> do <c>.stringsdict</c>: o número do argumento e as formas por categoria. A forma
/// escolhida substitui a especificação inteira no texto principal, com <c>%arg</c> trocado pelo valor.
/// </summary>
public sealed record PluralSubstitution(int Argument, IReadOnlyDictionary<string, string> Forms);
