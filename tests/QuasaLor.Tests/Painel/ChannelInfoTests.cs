using QuasaLor.Painel;
using Windows.System;

namespace QuasaLor.Tests;

public class ChannelInfoTests
{
    [Theory]
    [InlineData(Channel.Home, VirtualKey.Number0, VirtualKeyModifiers.Control, "00")]
    [InlineData(Channel.Startup, VirtualKey.Number9, VirtualKeyModifiers.Control, "09")]
    [InlineData(Channel.TuneUp, VirtualKey.Number0, VirtualKeyModifiers.Control | VirtualKeyModifiers.Menu, "10")]
    [InlineData(Channel.Disks, VirtualKey.Number1, VirtualKeyModifiers.Control | VirtualKeyModifiers.Menu, "11")]
    public void ChannelsTakeCtrlDigitThenCtrlAltDigit(Channel channel, VirtualKey key, VirtualKeyModifiers modifiers, string number)
    {
        Assert.Equal((key, modifiers), channel.Shortcut());
        Assert.Equal(number, channel.Number());
    }

    [Fact]
    public void EveryChannelHasItsOwnShortcut()
    {
        Assert.Equal(Enum.GetValues<Channel>(), ChannelInfo.All);
        Assert.Equal(ChannelInfo.All.Count, ChannelInfo.All.Select(c => c.Shortcut()).Distinct().Count());
    }
}
