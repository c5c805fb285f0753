using QuasaLor.Painel.Components;

namespace QuasaLor.Tests;

public class MiddleTrimmedTextTests
{
    [Theory]
    [InlineData("abcdefgh", 5, "ab…fgh")]
    [InlineData("abcdefgh", 4, "ab…gh")]
    [InlineData("abcdefgh", 1, "…h")]
    [InlineData("abcdefgh", 0, "…")]
    public void CutKeepsBothEndsAndGivesTheTailTheOddCharacter(string text, int kept, string expected)
        => Assert.Equal(expected, MiddleTrimmedText.Cut(text, kept));
}
