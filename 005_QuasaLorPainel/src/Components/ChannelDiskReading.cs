using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Timer = System.Timers.Timer;

namespace QuasaLor.Painel.Components;

/// A disk's free and total space, with an optional name and a count of external disks.
public sealed record ChannelDiskReading(long Free, long Total, string? Name = null, int Externals = 0)
{
    /// The fraction of the disk that is used, between 0 and 1; 0 when the total is unknown.
    public double UsedFraction => Total > 0 ? Math.Clamp(1 - (double)Free / Total, 0, 1) : 0;
}
