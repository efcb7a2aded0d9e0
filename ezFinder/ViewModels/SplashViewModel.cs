/*
 * Holds a splash window's progress value, status and detail text and indeterminate flag as
 * toolkit-generated observable properties. Cancel forwards to the callback given at construction.
 * Close passes its result to RequestClose, which the view sets.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using Fenravik.Core.Wpf.Services;

namespace ezFinder.ViewModels;

public partial class SplashViewModel : ObservableObject
{
    [ObservableProperty]
    private double progressValue;
    [ObservableProperty]
    private string statusMessage = CoreLanguageManager.Instance.GetLocalizedString("Progress_Prepare");
    [ObservableProperty]
    private string detailMessage = "";
    [ObservableProperty]
    private bool isIndeterminate;

    private readonly Action? _onCancel;

    // Callback for Window.Close
    public Action<bool>? RequestClose { get; set; }

    public SplashViewModel(Action? onCancel = null)
    {
        _onCancel = onCancel;
    }

    [RelayCommand]
    private void Cancel()
    {
        _onCancel?.Invoke();
    }

    public void Close(bool ok)
    {
        // Does nothing if no view has set RequestClose.
        RequestClose?.Invoke(ok);
    }
}
