/*
 * Wraps an MftRecord for data binding: identity fields are copied once in the constructor and stay
 * read-only, while Size, MTime, FullPath and Icon can change later. Their setters raise
 * PropertyChanged only when the new value differs. FullPath is stored without a drive and gets the
 * drive letter added each time it is read.
 */
using System;
using System.IO;
using System.ComponentModel;
using ezFinder.Models;
using System.Windows.Media;

namespace ezFinder.ViewModels
{
    public class MftRecordViewModel : INotifyPropertyChanged
    {
        private long _size;
        private long _mTime;
        private string _fullPath = "";
        private ImageSource? _icon;

        public long Id { get; }
        public string VolumeGuid { get; }
        public ulong Reference { get; }
        public ulong ParentRef { get; }
        public string FileName { get; }
        public bool IsDir { get; }
        public string? DriveLetter { get; }

        public long Size
        {
            get => _size;
            set
            {
                if (_size != value)
                {
                    _size = value;
                    OnPropertyChanged(nameof(Size));
                }
            }
        }

        public long MTime
        {
            get => _mTime;
            set
            {
                if (_mTime != value)
                {
                    _mTime = value;
                    OnPropertyChanged(nameof(MTime));
                }
            }
        }

        public string FullPath
        {
            get
            {
                // Only the stored path is compared and raised in the setter, so the drive prefix
                // added here never affects change detection.
                if (!string.IsNullOrEmpty(DriveLetter))
                {
                    // Leading separators are trimmed because Path.Combine returns the second part
                    // unchanged when it is rooted; "C:\" and "\Users\a.txt" give "C:\Users\a.txt".
                    // A null stored path yields just the drive letter.
                    return Path.Combine(DriveLetter, _fullPath?.TrimStart('\\', '/') ?? "");
                }
                return _fullPath;
            }
            set
            {
                if (_fullPath != value)
                {
                    _fullPath = value;
                    OnPropertyChanged(nameof(FullPath));
                }
            }
        }

        public ImageSource? Icon
        {
            get => _icon;
            set
            {
                if (_icon != value)
                {
                    _icon = value;
                    OnPropertyChanged(nameof(Icon));
                }
            }
        }

        public MftRecordViewModel(MftRecord model)
        {
            Id = model.Id;
            VolumeGuid = model.VolumeGuid;
            Reference = model.Reference;
            ParentRef = model.ParentRef;
            FileName = model.FileName;
            IsDir = model.IsDir;
            // These go through the setters, but no handler can be attached yet, so no events fire.
            Size = model.Size;
            MTime = model.MTime;
            DriveLetter = model.DriveLetter;
            // A null model path is stored as "", not null.
            FullPath = model.FullPath ?? "";
        }

        public MftRecordViewModel()
        {
        }

        public void UpdateFullPath(string? newPath)
        {
            // Null is stored as is, so without a drive letter FullPath then reads back null.
            FullPath = newPath;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
