/*
 * Declares four internal reason values, sharing Clean, Uninstall and Update with LicenceAction but
 * ending with Buy instead of EmptyTrash.
 */
namespace QuasaLor.App.Shell;

internal enum PaywallReason
{
    Clean,
    Uninstall,
    Update,
    Buy
}
