/*
 * Holds the user's settings: a language name, several display switches, a list of commands that
 * pair a key with a home URL and a search URL prefix, and a list of shortcuts. CreateDefault
 * builds the first-run values. SettingClone and the item Clone methods build copies with new list
 * and item objects, so edits to a copy leave the source unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ezFinder.Models
{
    public class SettingModel
    {
        public string Language { get; set; } = "en-US";
        /// <summary>
        /// These initializers apply only when an instance is built without CreateDefault, and they
        /// differ from it: hidden files are off here but on there.
        /// </summary>
        public bool ShowHiddenFiles { get; set; } = false;
        public bool ShowWebSearch { get; set; } = false;
        public bool ShowPreview { get; set; } = false;
        public bool ShowCommands { get; set; } = false;
        public bool IsCaseSensitive { get; set; } = true;

        public List<CommandItem> Commands { get; set; } = new();

        public List<ShortcutItem> Shortcuts { get; set; } = new();

        /// <summary>
        /// Language takes the current UI culture's name, for example ko-KR on a Korean system, so
        /// it follows the machine rather than the en-US initializer. The defaults also hold four
        /// URL commands and one Alt+Alt shortcut.
        /// </summary>
        public static SettingModel CreateDefault() => new SettingModel
         {
             Language = System.Globalization.CultureInfo.CurrentUICulture.Name, // 시스템언어 적용
             ShowHiddenFiles = true,
             ShowWebSearch = false,
             ShowPreview = false,
             IsCaseSensitive = true,
             ShowCommands = false,
             Commands = new()
             {
                new CommandItem { CommandName = "Naver",   CommandKey = "N", Url = "https://www.naver.com/",   SearchUrl = "https://search.naver.com/search.naver?query=", IsUrl = true, IsVisible = true},
                new CommandItem { CommandName = "Google",   CommandKey = "G", Url = "https://www.google.com/",   SearchUrl = "https://www.google.com/search?q=", IsUrl = true, IsVisible = true},
                new CommandItem { CommandName = "Coupang",   CommandKey = "C", Url = "https://www.coupang.com/",   SearchUrl = "https://www.coupang.com/np/search?q=", IsUrl = true, IsVisible = true},
                new CommandItem { CommandName = "Youtube",   CommandKey = "Y", Url = "https://www.youtube.com/",   SearchUrl = "https://www.youtube.com/results?search_query=", IsUrl = true, IsVisible = true},
             },
             Shortcuts = new()
             {
                new ShortcutItem { ShortcutKey = "Alt+Alt", ShortcutMode = ShortcutMode.AltAlt },
            },
         };
        /// <summary>
        /// Rebuilds each item field by field instead of calling the items' Clone methods, so a
        /// property added to CommandItem or ShortcutItem must be copied here as well as in its
        /// Clone. Both lists must be non-null, because Select throws on a null source.
        /// </summary>
        public SettingModel SettingClone() => new SettingModel
        {
            Language = this.Language,
            ShowHiddenFiles = this.ShowHiddenFiles,
            ShowWebSearch = this.ShowWebSearch,
            ShowPreview = this.ShowPreview,
            IsCaseSensitive = this.IsCaseSensitive,
            ShowCommands = this.ShowCommands,
            Commands = Commands.Select(s => new CommandItem
            {
                CommandName = s.CommandName,
                Url = s.Url,
                SearchUrl = s.SearchUrl,
                IsUrl = s.IsUrl,
                CommandKey = s.CommandKey,
                IsVisible = s.IsVisible,
            }).ToList(),
            Shortcuts = Shortcuts.Select(s => new ShortcutItem
            {
                ShortcutKey = s.ShortcutKey,
                ShortcutMode = s.ShortcutMode,
            }).ToList(),
        };
    }

    public class CommandItem
    {
        /// <summary>
        /// Copies all six properties; since they are strings and bools, the copy shares nothing
        /// mutable with the source.
        /// </summary>
        public CommandItem Clone() => new CommandItem
        {
            CommandName = this.CommandName,
            Url = this.Url,
            SearchUrl = this.SearchUrl,
            IsUrl = this.IsUrl,
            CommandKey = this.CommandKey,
            IsVisible = this.IsVisible,
        };
        public string CommandName { get; set; } = "";
        public string CommandKey { get; set; } = "";
        public string Url { get; set; } = "";
        /// <summary>
        /// In the defaults, this is a search address that ends in an empty query parameter such as
        /// q=.
        /// </summary>
        public string SearchUrl { get; set; } = "";
        public bool IsUrl { get; set; } = true;
        public bool IsVisible { get; set; } = true;
    }

    public class ShortcutItem
    {
        public ShortcutItem Clone() => new ShortcutItem
        {
            ShortcutKey = this.ShortcutKey,
            ShortcutMode = this.ShortcutMode,
        };
        public string ShortcutKey { get; set; } = "";

        /// <summary>
        /// Nothing here ties ShortcutKey to ShortcutMode; CreateDefault sets both to the Alt+Alt
        /// pair so that they agree.
        /// </summary>
        public ShortcutMode ShortcutMode { get; set; } = ShortcutMode.AltAlt;
    }
}
