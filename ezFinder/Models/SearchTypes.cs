namespace ezFinder.Models;

/// <summary>
/// Values are compared as strings, so their exact text must stay fixed.
/// </summary>
public static class SearchTypes
{
    // One-click (single left-click)
    public const string click = "click";

    // Enter-key activation
    public const string enter = "enter";

}
