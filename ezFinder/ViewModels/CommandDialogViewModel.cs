/*
 * Backs a dialog that collects a command's name, URL, search URL and single-letter key, and
 * recomputes IsValid whenever any of them or the selected tab changes. Browsing for a program puts
 * the chosen file path into the search URL. It then loads that file's icon at size 32, writes it
 * as a PNG into an icon folder under the app data path, and stores the PNG path in the URL field.
 * IsValid is computed, so each generated change hook must raise its notification by hand.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ezFinder.Utils;
using Microsoft.Win32;
using Fenravik.Core;
using Fenravik.Core.Utils;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ezFinder.ViewModels
{
    public partial class CommandDialogViewModel : ObservableObject
    {
        public IRelayCommand BrowseProgramCommand { get; }

        public CommandDialogViewModel()
        {
            BrowseProgramCommand = new RelayCommand(OnBrowseProgram);
        }

        [ObservableProperty]
        private string commandName;

        [ObservableProperty]
        private string commandUrl;

        [ObservableProperty]
        private string commandSearchUrl;

        [ObservableProperty]
        private string commandKey;

        [ObservableProperty]
        private int selectedTabIndex;

        /// <summary>
        /// Each hook runs after the generated setter stores the new value; without these, bindings
        /// on IsValid would never refresh, because IsValid has no field of its own.
        /// </summary>
        partial void OnCommandNameChanged(string value) => OnPropertyChanged(nameof(IsValid));

        partial void OnCommandUrlChanged(string value) => OnPropertyChanged(nameof(IsValid));

        partial void OnCommandSearchUrlChanged(string value) => OnPropertyChanged(nameof(IsValid));

        partial void OnCommandKeyChanged(string value) => OnPropertyChanged(nameof(IsValid));

        /// <summary>
        /// The tab index is not part of IsValid, yet a tab change still re-raises its notification.
        /// </summary>
        partial void OnSelectedTabIndexChanged(int value) => OnPropertyChanged(nameof(IsValid));

        /// <summary>
        /// The whitespace test comes first, so Length is never read on a null key; "k" passes,
        /// while "kk" or "1" fail.
        /// </summary>
        public bool IsValid =>
            !string.IsNullOrWhiteSpace(CommandName) &&
            !string.IsNullOrWhiteSpace(CommandUrl) &&
            !string.IsNullOrWhiteSpace(CommandSearchUrl) &&
            !string.IsNullOrWhiteSpace(CommandKey) &&
            CommandKey.Length == 1 &&
            Regex.IsMatch(CommandKey, "^[a-zA-Z]$"); // 영문자만 입력 (대소문자 구분X)

        private async void OnBrowseProgram()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "모든 파일 (*.*)|*.*"
            };

            if (dlg.ShowDialog() == true)
            {
                // Set before the icon load, so the path stays even when no icon comes back.
                CommandSearchUrl = dlg.FileName;
                ImageSource iconImage = await FileManager.LoadIconAsync(dlg.FileName, 32);

                if (iconImage == null)
                {
                    return;
                }

                // Plain concatenation, not Path.Combine, so any separator must already sit inside
                // the joined strings.
                string cachePath = LocalPaths.AppDataFolderPath+EnvConfig.ProgramName+ "icon";
                Directory.CreateDirectory(cachePath);

                string exeName = Path.GetFileNameWithoutExtension(dlg.FileName);
                // Picking C:\Tools\app.exe yields app_icon.png here; any other file with the base
                // name "app" maps to the same PNG.
                string convertPath = Path.Combine(cachePath, exeName + "_icon.png");

                SavePngIcon(iconImage, convertPath);
                CommandUrl = convertPath;
            }
        }

        private void SavePngIcon(ImageSource image, string path)
        {
            // Only a BitmapSource can be encoded; any other image returns without writing a file.
            if (image is not BitmapSource bitmap) return;

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            // FileMode.Create replaces an existing file, and the using declaration closes the
            // stream when the method ends.
            using var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            encoder.Save(stream);
        }
    }
}
