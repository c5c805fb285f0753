/*
 * Checks that a middle cut keeping five characters of "abcdefgh" keeps two at the head and three
 * at the tail.
 */
using QuasaLor.Painel.Components;

namespace QuasaLor.Tests;

public class MiddleTrimmedTextTests
{
    [Theory]
    [InlineData("abcdefgh", 5, "ab…fgh")]
    public void CutKeepsBothEndsAndGivesTheTailTheOddCharacter(string text, int kept, string expected)
        => Assert.Equal(expected, MiddleTrimmedText.Cut(text, kept));
}
