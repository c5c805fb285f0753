using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

// A phase's surface; Primary is the control that takes focus when the phase is shown.
public abstract class PhasePanel : UserControl
{
    /// <summary>
    /// May stay null; the view then falls back to the panel itself or its first focusable element.
    /// </summary>
    public Control? Primary { get; protected set; }
}
