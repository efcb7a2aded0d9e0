/*
 * Startup progress window for indexing. Callers on any thread feed it phase, percent and drive, or
 * plain status text, and each call is marshalled to the UI thread. A 16 ms timer eases the
 * displayed progress toward the latest target instead of jumping. The view model can ask the
 * window to close through RequestClose, and callers can close it through CloseSuccess or
 * CloseFail. Both paths set DialogResult so the caller can tell success from cancel.
 */
using ezFinder.Models;
using ezFinder.ViewModels;
using Fenravik.Core.Wpf.Services;
using System;
using System.Windows;
using System.Windows.Threading;

namespace ezFinder.Views;

public partial class SplashWindow : Window
{
    private readonly SplashViewModel _vm;

    /// <summary>
    /// The timer moves the displayed progress toward the target, and UpdateProgress sets the
    /// target.
    /// </summary>
    private double _displayedProgress = 0;
    private double _targetProgress = 0;
    private readonly DispatcherTimer _smoothTimer;

    public SplashViewModel ViewModel => _vm;

    public SplashWindow(Action? onCancel = null) : base()
    {
        InitializeComponent();

        _vm = new SplashViewModel(onCancel)
        {
            RequestClose = ok => this.CloseSafe(ok)
        };
        DataContext = _vm;

        // 🔹 DispatcherTimer 흐름
        _smoothTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
        // Each tick covers 10% of the remaining distance and snaps once within 0.1. Going from 0
        // to 50, the values run 5, 9.5, 13.55 and so on, slowing as they near 50.
        _smoothTimer.Tick += (s, e) =>
        {
            double diff = _targetProgress - _displayedProgress;
            if (Math.Abs(diff) < 0.1)
                _displayedProgress = _targetProgress;
            else
                _displayedProgress += diff * 0.1;

            _vm.ProgressValue = _displayedProgress;
        };
        _smoothTimer.Start();

        // Show이 끝난 “다음 렌더 사이클”에 실행
        this.Loaded += (_, __) =>
        {
            // Making the window topmost and then clearing the flag at idle priority brings it to
            // the front without keeping it above other windows.
            this.Topmost = true;
            this.Activate();
            this.Dispatcher.BeginInvoke(new Func<bool>(() => this.Topmost = false), DispatcherPriority.ApplicationIdle);
        }; 
    }

    protected override void OnClosed(EventArgs e)
    {
        // The timer is stopped so it does not keep ticking and writing progress after the window
        // has closed.
        _smoothTimer.Stop();
        base.OnClosed(e);
    }

    // 🔹 MainWindow에서 호출: 단계, 퍼센트, 드라이브
    public void UpdateProgress(int phase, int percent, string drive)
    {
        // UI 스레드 보장
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => UpdateProgress(phase, percent, drive));
            return;
        }

        // 목표 진행률 갱신 -> 타이머가 부드럽게 따라감
        _targetProgress = percent;

        // 인디케이터 모드 강제 해제 및 퍼센트 텍스트 갱신
        _vm.IsIndeterminate = false;
        // The percent text changes at once, while the bar catches up through the timer.
        _vm.DetailMessage = $"{percent}%";

        // 라벨 갱신 (원본 phase 기준)
        _vm.StatusMessage = (MftPhase)phase switch
        {
            MftPhase.MFT_INDEX => drive + " " + CoreLanguageManager.Instance.GetLocalizedString("Progress_Indexing_Scan"),
            MftPhase.MFT_PATH_BUILD => CoreLanguageManager.Instance.GetLocalizedString("Progress_Getting_Path"),
            MftPhase.MFT_PATH_WRITE => CoreLanguageManager.Instance.GetLocalizedString("Progress_Writing_Path"),
            MftPhase.MFT_PATH_END => CoreLanguageManager.Instance.GetLocalizedString("Progress_Success_Path"),
            MftPhase.MFT_POST_BUILD => CoreLanguageManager.Instance.GetLocalizedString("Progress_Post_Build"),
            MftPhase.MFT_END => CoreLanguageManager.Instance.GetLocalizedString("Progress_Indexing_Complte"),
            MftPhase.MFT_FAIL => CoreLanguageManager.Instance.GetLocalizedString("Progress_Indexing_Fail"),
            _ => CoreLanguageManager.Instance.GetLocalizedString("Progress_Prepare"),
        };
    }

    /// <summary>
    /// Replaces the status label directly and does not touch progress or the indeterminate state.
    /// </summary>
    public void UpdateStatus(string message)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => UpdateStatus(message));
            return;
        }
        _vm.StatusMessage = message;
    }

    public void CloseSuccess() => CloseSafe(true);
    public void CloseFail() => CloseSafe(false);

    /// <summary>
    /// Setting DialogResult throws when the window was not opened with ShowDialog. The empty catch
    /// makes sure Close still runs in that case.
    /// </summary>
    private void CloseSafe(bool ok)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => CloseSafe(ok));
            return;
        }
        try
        {
            DialogResult = ok; // 실패 시 false → MainWindow에서 취소로 간주
        }
        catch { }
        Close();
    }

    private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
        {
            this.DragMove();
        }
    }

}
