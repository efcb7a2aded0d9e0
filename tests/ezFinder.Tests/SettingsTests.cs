/*
 * Tests SettingManager and the settings view models against the real settings file at
 * LocalPaths.SettingPath. Each test starts with Restart, which deletes or rewrites that file and
 * clears the singleton by reflection so the next Instance loads from disk. Assertions compare the
 * manager's lists, its Setting model and the file read back through Saved. The view model tests
 * show that edits stay in the view model until Apply hands them to the manager, and that Reset
 * drops unapplied edits.
 */
using System.Reflection;
using System.Text.Json;
using ezFinder.Models;
using ezFinder.Services;
using ezFinder.Utils;
using ezFinder.ViewModels;
using ezFinder.ViewModels.Settings;
using Fenravik.Core.Utils;

namespace ezFinder.Tests;

[Collection("Settings")]
public class SettingsTests
{
    /// <summary>
    /// Drops the singleton so the next SettingManager.Instance reads the settings file again, as
    /// a new start of the program does.
    /// </summary>
    private static SettingManager Restart(string? fileContent = null)
    {
        // File.Delete does not throw for a missing file but does for a missing folder, so the
        // folder is made first.
        Directory.CreateDirectory(LocalPaths.AppDataFolderPath);
        File.Delete(LocalPaths.SettingPath);
        // With no content, the manager starts with no file and falls back to its defaults.
        if (fileContent != null)
            File.WriteAllText(LocalPaths.SettingPath, fileContent);
        typeof(SettingManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        return SettingManager.Instance;
    }

    /// <summary>
    /// A fresh start with one program command whose icon file exists, as CommandDialog adds it.
    /// </summary>
    private static (CommandItem Command, string Icon) AddProgramCommand(string name)
    {
        var manager = Restart();
        // Kept in the app data folder; only its existence matters, so its content is a
        // placeholder.
        var icon = Path.Combine(LocalPaths.AppDataFolderPath, name + "_icon.png");
        File.WriteAllText(icon, "png");
        // IsUrl false marks a program command, whose Url holds the icon path.
        var command = new CommandItem { CommandName = name, CommandKey = name[..1], Url = icon, SearchUrl = name + ".exe", IsUrl = false };
        manager.AddCommand(command);
        return (command, icon);
    }

    /// <summary>
    /// Reads what is on disk now, so assertions through it check what was saved rather than what is
    /// in memory.
    /// </summary>
    private static SettingModel Saved() => JsonSerializer.Deserialize<SettingModel>(File.ReadAllText(LocalPaths.SettingPath))!;

    [Fact]
    public void MissingFile_GivesDefaultsAndWritesThem()
    {
        var manager = Restart();

        Assert.True(manager.Setting.ShowHiddenFiles);
        Assert.Equal(4, manager.Commands.Count);
        Assert.Equal(ShortcutMode.AltAlt, Assert.Single(manager.Shortcuts).ShortcutMode);
        // The defaults are written to disk by the load itself, before any save.
        Assert.Equal(4, Saved().Commands.Count);
    }

    [Fact]
    public void BrokenJson_GivesDefaultsAndKeepsTheFile()
    {
        var manager = Restart("{ broken");

        Assert.True(manager.Setting.ShowHiddenFiles);
        Assert.Equal(4, manager.Commands.Count);
        // The unreadable file is left untouched at load, and its content appears in the .bak file
        // after the first save.
        Assert.Equal("{ broken", File.ReadAllText(LocalPaths.SettingPath));
        manager.SaveSetting();
        Assert.Equal("{ broken", File.ReadAllText(LocalPaths.SettingPath + ".bak"));
    }

    [Fact]
    public void AddCommand_IsSaved()
    {
        var manager = Restart();

        // The manager's own AddCommand saves at once, unlike the view model, which waits for
        // Apply.
        manager.AddCommand(new CommandItem { CommandName = "Bing", CommandKey = "B", Url = "https://www.bing.com/" });

        Assert.Contains(Saved().Commands, c => c.CommandName == "Bing" && c.CommandKey == "B");
    }

    [Theory]
    [InlineData("ko-KR", "ko-KR")]
    [InlineData("fr-FR", "en-US")]
    public void LocalLanguage_NormalisesAndSaves(string stored, string expected)
    {
        Restart();

        Assert.Equal(expected, LanguageManager.LocalLanguage(stored));
        Assert.Equal(expected, Saved().Language);
    }

    [Theory]
    [InlineData("ja", "ja-JP")]
    [InlineData("zh-TW", "de-DE")]
    public void MigrationLanguage_ConvertsOnlyShortCodes(string stored, string expected)
    {
        // The file starts with de-DE, so a stored value that is not converted leaves de-DE in
        // place.
        Restart(JsonSerializer.Serialize(new SettingModel { Language = "de-DE" }));

        LanguageManager.MigrationLanguage(stored);

        Assert.Equal(expected, SettingManager.Instance.Setting.Language);
        Assert.Equal(expected, Saved().Language);
    }

    [Fact]
    public void CommandDelete_RemovesIconOnApplyOnly()
    {
        var (tool, icon) = AddProgramCommand("Tool");
        var vm = new SettingsCommandViewModel();

        vm.DeleteCommand(tool);
        Assert.True(File.Exists(icon));
        // Delete only marks the view model modified; the icon stays until Apply.
        Assert.True(vm.IsModified);

        vm.Apply();
        Assert.False(File.Exists(icon));
        // The manager's Commands and its Setting.Commands are checked separately, as Apply must
        // update both.
        Assert.DoesNotContain(SettingManager.Instance.Commands, c => c.CommandName == "Tool");
        Assert.DoesNotContain(SettingManager.Instance.Setting.Commands, c => c.CommandName == "Tool");
    }

    [Fact]
    public void CommandReset_BringsDeletedCommandBackAndKeepsItsIcon()
    {
        var (tool, icon) = AddProgramCommand("Kept");
        var vm = new SettingsCommandViewModel();

        vm.DeleteCommand(tool);
        vm.AddCommand(new CommandItem { CommandName = "New", CommandKey = "W" });
        // Reset undoes both the delete and the add, so Apply writes back the original list and
        // keeps the icon.
        vm.Reset();
        vm.Apply();

        Assert.True(File.Exists(icon));
        Assert.Contains(vm.SettingCommands, c => c.CommandName == "Kept");
        Assert.DoesNotContain(SettingManager.Instance.Commands, c => c.CommandName == "New");
    }

    [Fact]
    public void CommandAdd_ReachesSettingsOnApply()
    {
        Restart();
        var vm = new SettingsCommandViewModel();

        vm.AddCommand(new CommandItem { CommandName = "Bing", CommandKey = "B" });
        Assert.DoesNotContain(SettingManager.Instance.Commands, c => c.CommandName == "Bing");

        vm.Apply();
        Assert.Contains(SettingManager.Instance.Commands, c => c.CommandName == "Bing");
        Assert.Contains(SettingManager.Instance.Setting.Commands, c => c.CommandName == "Bing");
    }

    [Fact]
    public void Shortcuts_AddDeleteApplyReset()
    {
        Restart();
        var vm = new SettingsShortcutViewModel();

        vm.AddShortcut(new ShortcutItem { ShortcutKey = "Ctrl+Ctrl", ShortcutMode = ShortcutMode.CtrlCtrl });
        // A new item with only the key set, so the delete cannot depend on the instance passed in.
        vm.DeleteShortcut(new ShortcutItem { ShortcutKey = "Alt+Alt" });
        vm.Apply();
        Assert.Equal(ShortcutMode.CtrlCtrl, Assert.Single(SettingManager.Instance.Shortcuts).ShortcutMode);
        Assert.Equal(ShortcutMode.CtrlCtrl, Assert.Single(SettingManager.Instance.Setting.Shortcuts).ShortcutMode);

        vm.AddShortcut(new ShortcutItem { ShortcutKey = "Tab+Tab", ShortcutMode = ShortcutMode.TabTab });
        // Reset after an Apply returns to the applied list, not to the defaults.
        vm.Reset();
        Assert.Equal("Ctrl+Ctrl", Assert.Single(vm.SettingShortcuts).ShortcutKey);
    }

    [Fact]
    public void General_ResetDiscardsEdits()
    {
        Restart();
        // Both values differ from the defaults (ShowPreview false, IsCaseSensitive true), so the
        // initializer alone marks the view model modified.
        var vm = new SettingsGeneralViewModel { ShowPreview = true, IsCaseSensitive = false };
        Assert.True(vm.IsModified);
        Assert.False(SettingManager.Instance.Setting.ShowPreview);

        vm.Reset();
        Assert.False(vm.ShowPreview);
        Assert.True(vm.IsCaseSensitive);
    }

    [Theory]
    [InlineData("Google", "G", true)]
    [InlineData("Google", "1", false)]
    [InlineData("Google", "GG", false)]
    [InlineData(" ", "G", false)]
    public void CommandDialog_IsValid(string name, string key, bool expected)
    {
        var vm = new CommandDialogViewModel { CommandName = name, CommandUrl = "https://www.google.com/", CommandSearchUrl = "https://www.google.com/search?q=", CommandKey = key };

        Assert.Equal(expected, vm.IsValid);
    }
}
