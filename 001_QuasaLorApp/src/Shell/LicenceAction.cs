/*
 * Declares four internal action values: Clean, Uninstall, Update and EmptyTrash.
 */
namespace QuasaLor.App.Shell;

internal enum LicenceAction
{
    Clean,
    Uninstall,
    Update,
    EmptyTrash
}
