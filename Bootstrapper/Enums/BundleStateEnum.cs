namespace Bootstrapper.Enums;

/// <summary>
/// BundleManager compares these by number: Unknown, NotInstalled and Incompatible come before the installed states.
/// </summary>
public enum BundleStateEnum
{
    Unknown = 0,
    NotInstalled,
    Incompatible,
    OlderInstalled,
    Current,
    NewerInstalled,
}
