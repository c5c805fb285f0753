/*
 * Checks each channel's shortcut and two-digit number: Startup is 09 on Ctrl+9, and TuneUp is 10
 * on Ctrl+Alt+0 (Menu is the Alt modifier), so numbering runs past nine.
 */
using QuasaLor.Painel;
using Windows.System;

namespace QuasaLor.Tests;

public class ChannelInfoTests
{
    [Theory]
    [InlineData(Channel.Startup, VirtualKey.Number9, VirtualKeyModifiers.Control, "09")]
    [InlineData(Channel.TuneUp, VirtualKey.Number0, VirtualKeyModifiers.Control | VirtualKeyModifiers.Menu, "10")]
    public void ChannelsTakeCtrlDigitThenCtrlAltDigit(Channel channel, VirtualKey key, VirtualKeyModifiers modifiers, string number)
    {
        Assert.Equal((key, modifiers), channel.Shortcut());
        Assert.Equal(number, channel.Number());
    }
}
