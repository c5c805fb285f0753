/*
 * Identifies a panel's screen; panels pass it in to build their header text.
 */
namespace QuasaLor.Painel;

public enum Channel
{
    Home,
    Junk,
    Lens,
    Large,
    Apps,
    Leftovers,
    Trash,
    Updates,
    Duplicates,
    Startup,
    TuneUp,
    Disks,
}
