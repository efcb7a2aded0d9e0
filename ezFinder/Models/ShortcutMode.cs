namespace ezFinder.Models;

/// <summary>
/// Defines the double-key activation mode for the global hotkey.
/// Determines which key (Tab, Ctrl, or Alt) must be pressed twice
/// in quick succession to toggle the ezFinder window.
/// </summary>
public enum ShortcutMode
{
    /// <summary>Activate with two rapid Tab key presses.</summary>
    TabTab,

    /// <summary>Activate with two rapid Ctrl key presses.</summary>
    CtrlCtrl,

    /// <summary>Activate with two rapid Alt key presses.</summary>
    AltAlt
}
