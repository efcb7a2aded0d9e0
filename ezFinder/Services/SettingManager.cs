using ezFinder.Models;
using Microsoft.VisualBasic.Logging;
using Fenravik.Core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Documents;

namespace ezFinder.Services
{
    public class SettingManager
    {
        private static SettingManager _instance;
        /// <summary>
        /// The first access builds the instance, which reads the settings file or writes a new one
        /// at that moment.
        /// </summary>
        public static SettingManager Instance => _instance ?? (_instance = new SettingManager());

        public SettingModel Setting { get; private set; }
        public ObservableCollection<CommandItem> Commands { get; private set; }
        public ObservableCollection<ShortcutItem> Shortcuts { get; private set; }

        private readonly string _path = LocalPaths.SettingPath;
        private SettingManager()
        {
            // 파일이 없을 때 기본 설정을 생성하고 저장
            if (!File.Exists(_path))
            {
                Setting = SettingModel.CreateDefault();
                SaveSetting();
            }
            else
            {
                // Unreadable or broken JSON gives null from LoadSetting, and so the defaults.
                Setting = LoadSetting() ?? SettingModel.CreateDefault();
            }

            // 컬렉션 초기화
            Commands = new ObservableCollection<CommandItem>(Setting.Commands ?? new List<CommandItem>());
            // Null lists from the file become empty collections.
            Shortcuts = new ObservableCollection<ShortcutItem>(Setting.Shortcuts ?? new List<ShortcutItem>());

            // 설정 모델과 컬렉션 동기화
            Setting.Commands = Commands.ToList();
            // These are copies, so later edits to Commands or Shortcuts reach Setting only when
            // the lists are reassigned.
            Setting.Shortcuts = Shortcuts.ToList();
        }

        private SettingModel LoadSetting()
        {
            if (File.Exists(_path))
            {
                try
                {
                    // 파일에서 설정을 로드하고 deserialize
                    return JsonSerializer.Deserialize<SettingModel>(File.ReadAllText(_path)) ?? new SettingModel();
                }
                catch (Exception)
                {
                    // json 파일이 잘못되었을 경우, 기본 설정 반환. The file is copied to .bak first, so
                    // the next save keeps the commands and shortcuts it held.
                    try { File.Copy(_path, _path + ".bak", true); } catch (Exception) { }
                    return null;
                }
            }
            return new SettingModel(); // 기본 설정 반환
        }

        public void SaveSetting()
        {
            try
            {
                // Creates the folder on first save; an existing folder is left alone.
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                var json = JsonSerializer.Serialize(Setting, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(_path, json);
            }
            catch (Exception)
            {
            }
        }

        public void ResetToDefault()
        {
            // 설정을 기본값으로 초기화
            Setting = SettingModel.CreateDefault();

            // Commands와 Shortcuts도 새로고침
            Commands.Clear();
            // Items are refilled in place so anything bound to these collections keeps the same
            // instance and sees the change. Nothing is written to disk here.
            foreach (var command in Setting.Commands)
            {
                Commands.Add(command);
            }

            Shortcuts.Clear();
            foreach (var shortcut in Setting.Shortcuts)
            {
                Shortcuts.Add(shortcut);
            }
        }

        public void AddCommand(CommandItem item)
        {
            Commands.Add(item);

            // Update the Setting to match the new state of Commands
            Setting.Commands = Commands.ToList();

            // The list is reassigned first, so the saved JSON includes the new item.
            SaveSetting(); // Save immediately after modification
        }
    }
}
