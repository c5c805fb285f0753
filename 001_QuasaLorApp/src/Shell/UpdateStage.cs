/*
 * Declares eight public stage values; NotInstalled is listed first, so it is zero and the default
 * value.
 */
namespace QuasaLor.App.Shell;

public enum UpdateStage
{
    NotInstalled,
    Idle,
    Checking,
    Downloading,
    UpToDate,
    Ready,
    Withheld,
    Failed
}
