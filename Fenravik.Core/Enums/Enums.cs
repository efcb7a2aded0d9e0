/*
 * Enums for event logging and update mode; LogHelper writes an event type and name into its log
 * line through ToString, so renaming a member changes the text already written in logs.
 */
namespace Fenravik.Core.Enums;

public enum EventTypeEnum
{
    Install,
    UnInstall,
    Update,
    Activate,
    EzFinder,
    Event,
    Screen,
    Operation,
}

public enum EventNameEnum
{
    Install,
    InstallComplete,
    Program,
    App_activate_view,
}

public enum EventNameEnum_ezFinder
{
    ExplorerStart,
    KeywordSearchStart,
    Use_Shortcut,
    OpenFile,
}

public enum TriggerSourceEnum
{
    Manual,
    Shortcut,
    Double_Clicd,
}

/// <summary>
/// None is what a missing update-info file reads as.
/// </summary>
public enum UpdateModeEnum
{
    None,
    Update,
    forced,
}
