/*
 * Selects a button's glyph, as EmptyPanel does with Rescan.
 */
namespace QuasaLor.Painel;

public enum PainelIcon
{
    Check,
    Search,
    Gear,
    Feedback,
    ChevronDown,
    ArrowRight,
    Rescan,
    Stop,
    Warning,
    ArrowLeft,
    Folder,
    Close,
    Power,
}
