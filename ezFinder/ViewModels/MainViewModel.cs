/*
 * Backs a file-search window. Text typed into SearchText passes through an Rx throttle and then
 * SearchFilter, which cancels the previous search, waits a short extra debounce, picks a search
 * mode from the characters of the query, fetches page 0 from the database engine and rebuilds
 * SearchResults on the UI thread. LoadMoreAsync appends later pages using the same query text and
 * cancellation token, replacing the trailing load-more placeholder. Until MigrationStatus reports
 * 100 and opens the database, searches return without touching the results. Selecting a result
 * fills the preview properties, and per-row icons load in the background, limited by a shared
 * semaphore.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ezFinder.Controls;
using ezFinder.DataBase;
using ezFinder.Models;
using ezFinder.Services;
using ezFinder.Utils;
using Fenravik.Core;
using Fenravik.Core.Enums;
using Fenravik.Core.Models.Request.MetaData;
using Fenravik.Core.Services;
using Fenravik.Core.Utils;
using Fenravik.Core.Wpf.Services;
using System.IO;

namespace ezFinder.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Stays null until LoadDataBase runs; SearchFilter and LoadMoreAsync both return early
        /// while it is null.
        /// </summary>
        DbSearchEngine? _db = null;
        /// <summary>
        /// Set on every MigrationStatus report below 100; SearchFilter copies it into IsMigration
        /// so the UI can show that migration is still running.
        /// </summary>
        public bool isMigrationing = false;
        /// <summary>
        /// One source per non-empty search, swapped atomically in SearchFilter. LoadMoreAsync
        /// borrows its token, so starting a new search also cancels a page load that is still
        /// pending.
        /// </summary>
        CancellationTokenSource? _searchCts;
        /// <summary>
        /// Decides whether icons are requested at all, both for the selected file and for each
        /// result row.
        /// </summary>
        readonly bool _onService;
        /// <summary>
        /// Shared between the background search task, the UI callbacks and LoadMoreAsync. The UI
        /// callback reads it again, so results are dropped if the query has been emptied in the
        /// meantime.
        /// </summary>
        private string _curSearchText = "";
        /// <summary>
        /// Receives every SearchText value; the pipeline built in the constructor turns it into
        /// SearchFilter calls.
        /// </summary>
        private readonly Subject<string> _searchInputStream = new();
        private readonly IDisposable _searchSubscription;
        /// <summary>
        /// Applied inside SearchFilter on top of the 800 ms Rx throttle, so a search starts roughly
        /// 950 ms after the last keystroke.
        /// </summary>
        private const int DebounceDelayMs = 150;

        // 전체 파일 검색 결과를 담는 컬렉션
        public BulkObservableCollection<MftRecordViewModel> SearchResults { get; } = new BulkObservableCollection<MftRecordViewModel>();

        [ObservableProperty]
        private bool isMigration;

        [ObservableProperty]
        private string migrationMessage;

        [ObservableProperty]
        private int migrationProgressValue;

        [ObservableProperty]
        public string searchText;

        /// <summary>
        /// Zero-based index of the last page shown. Each new search resets it to 0, and
        /// LoadMoreAsync advances it only after a page has been appended: after one load-more it is
        /// 1, and the next request asks for page 2.
        /// </summary>
        int _currentPage = 0;
        const int PageSize = 100;  // 한 번에 불러올 개수

        [ObservableProperty]
        private bool showSearchHint = true;

        [ObservableProperty]
        private bool showHideSearchResult = false;

        [ObservableProperty]
        public bool showSearchKeywordHint = false;
        /// <summary>
        /// When true, the end of each search shows the keyword hint if there are results and hides
        /// it if there are none.
        /// </summary>
        public bool kewordMode = false;


        [ObservableProperty]
        private bool showCommands = false;

        [ObservableProperty]
        private MftRecordViewModel selectedFile;

        [ObservableProperty]
        private bool isThumbnailImage;

        [ObservableProperty]
        private ImageSource selectedFileIcon;

        [ObservableProperty]
        private string selectedFileName;

        [ObservableProperty]
        private string selectedFilePath;

        [ObservableProperty]
        private bool hasSearchResult;

        /// <summary>
        /// A new AsyncRelayCommand is built on each read; every placeholder keeps the instance it
        /// was given when it was created.
        /// </summary>
        public ICommand LoadMoreCommand => new AsyncRelayCommand(LoadMoreAsync);
        /// <summary>
        /// A plain property, so each assignment below is followed by a manual OnPropertyChanged.
        /// </summary>
        public bool HasMoreResults { get; private set; }

        /// <summary>
        /// Matches text made only of Hangul compatibility consonants (ㄱ..ㅎ); because of the +, an
        /// empty string never matches.
        /// </summary>
        private static readonly Regex ChoseongOnlyRegex = new Regex(@"^[\u3131-\u314E]+$", RegexOptions.Compiled);

        /// <summary>
        /// Static, so at most 8 icon loads run at once across all instances and across both the
        /// search and load-more paths.
        /// </summary>
        private static readonly SemaphoreSlim _iconSemaphore = new(8);

        // ★ 클래스-레벨 혹은 생성자에서 한 번만 생성 ★
        private static readonly ConcurrentQueue<(MftRecordViewModel vm, ImageSource icon)> _iconQueue = new();
        /// <summary>
        /// Built once for the type, on the thread that first uses the class; every 100 ms it moves
        /// queued icons onto their row view models.
        /// </summary>
        private static readonly DispatcherTimer _iconTimer = CreateBatchTimer();

        /// <summary>
        /// The search itself runs later, once the throttle in the constructor lets the value
        /// through.
        /// </summary>
        partial void OnSearchTextChanged(string value)
        {
            ShowSearchHint = string.IsNullOrEmpty(value);
            _searchInputStream.OnNext(value);
        }

        /// <summary>
        /// Fills the detail pane: a 256 px preview for image files, otherwise a 128 px icon from
        /// the worker when the service is on.
        /// </summary>
        partial void OnSelectedFileChanged(MftRecordViewModel value)
        {
            if (value == null)
            {
                SelectedFileName = "";
                SelectedFilePath = "";
                IsThumbnailImage = false;
                SelectedFileIcon = null;
                HasSearchResult = false;
                return;
            }

            SelectedFileName = value.FileName ?? "";
            SelectedFilePath = value.FullPath ?? "";
            HasSearchResult = true;

            // 이미지 파일이면 미리보기 표시
            if (!value.IsDir && FileManager.IsImageFile(SelectedFilePath))
            {
                // If the preview throws, control falls through to the icon path below instead of
                // leaving stale data.
                try
                {
                    SelectedFileIcon = FileManager.GetFilePreview(SelectedFilePath, 256);
                    IsThumbnailImage = true;
                    return;
                }
                catch
                {
                }
            }

            // A non-image file shows no preview, and without the service no icon either.
            IsThumbnailImage = false;
            SelectedFileIcon = null;
            // The icon is only assigned when the worker returns one; otherwise SelectedFileIcon
            // stays null as set just above.
            if (_onService)
            {
                var icon = WorkerCmd.RequestFileIcon(SelectedFilePath, 128);
                if (icon != null)
                {
                    SelectedFileIcon = icon;
                    IsThumbnailImage = false;
                }
            }
        }

        /// <summary>
        /// True if any character is a compatibility consonant, e.g. "ㄱ가" → true, "가" → false.
        /// </summary>
        private static bool ContainsChoseong(string text)
        {
            foreach (char ch in text)
                if (ch >= '\u3131' && ch <= '\u314E')
                    return true;
            return false;
        }

        /// <summary>
        /// Checks only precomposed syllables; a bare consonant such as "ㄱ" does not count.
        /// </summary>
        private static bool ContainsHangul(string text)
        {
            foreach (char ch in text)
                if (ch >= '\uAC00' && ch <= '\uD7A3')   // 가-힣
                    return true;
            return false;
        }


        /// <summary>
        /// Runs on the UI thread through ObserveOn. It resets state synchronously, then does the
        /// debounce, the query and the result rebuild on a pool thread that posts back to the
        /// dispatcher.
        /// </summary>
        void SearchFilter(string? searchText)
        {
            // IsMigration is cleared and set again from isMigrationing on each search, so the
            // indicator follows the current migration state.
            this.IsMigration = false;
            if (this.isMigrationing)
            {
                this.IsMigration = true;
            }

            _curSearchText = searchText ?? string.Empty;

            // 0) 빈 쿼리: 바로 clear → 리턴
            if (string.IsNullOrWhiteSpace(_curSearchText))
            {
                // Invoke blocks until the list is cleared. An empty query does not cancel
                // _searchCts; a search still in flight is dropped instead by the whitespace check
                // made on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.SearchResults.Clear();
                    _currentPage = 0;
                    this.SelectedFileIcon = null;
                    this.SelectedFileName = "";
                    this.ShowHideSearchResult = false;
                    this.HasMoreResults = false;
                    this.HasSearchResult = false;
                    this.IsMigration = false;   //<- 초성 or 한글 입력후 '삭제' 키를 눌렀을 때
                    OnPropertyChanged(nameof(HasMoreResults));
                });
                return;
            }

            // 1) 이전 검색 취소
            var oldCts = Interlocked.Exchange(ref _searchCts, new CancellationTokenSource());
            // The old task sees the cancellation either in its Task.Delay or at the checks made
            // after SearchAsync.
            oldCts?.Cancel();
            oldCts?.Dispose();


            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
            }, DispatcherPriority.Send);


            // Captured before Task.Run, so the task tests its own search's token and never the
            // token of a later one.
            var token = _searchCts.Token;

            // 4) 페이지네이션 초기화
            _currentPage = 0;
            // Cleared right away so no load-more can run against the previous result set while the
            // new page is being fetched.
            this.HasMoreResults = false;
            this.HasSearchResult = false;

            // 5) 실제 검색 실행
            _ = Task.Run(async () =>
            {
                try
                {
                    // ★ 디바운스: 입력 멈춘 후 DebounceDelayMs 동안 대기
                    await Task.Delay(DebounceDelayMs, token);
                    // The order of the branches below matters: "ㄱㄴ" → Initials, "ㄱ나" → Mixed,
                    // ".txt" → Extension, "path:abc" → PathHash, "abc" → Auto. ".ㄱ가" is Mixed,
                    // because the mixed test runs before the extension test.
                    if (token.IsCancellationRequested) return;

                    // ─── 검색 모드 판단 로직 ───
                    SearchMode mode;
                    if (ChoseongOnlyRegex.IsMatch(_curSearchText))
                    {
                        // 1) '초성 전용' 판단 → 초성만 인덱스
                        mode = SearchMode.Initials;
                    }
                    else if (ContainsChoseong(_curSearchText) && ContainsHangul(_curSearchText))
                    {
                        // 2) 초성 + 한글 混在 → Mixed
                        mode = SearchMode.Mixed;
                    }
                    else if (_curSearchText.StartsWith("."))
                    {
                        // 3) 확장자 검색
                        mode = SearchMode.Extension;
                    }
                    else if (_curSearchText.StartsWith("path:"))
                    {
                        // 4) 경로 해시 검색
                        mode = SearchMode.PathHash;
                    }
                    else
                    {
                        // 5) 그 외 순수 한글 / 영문 → Auto (Name 또는 Tri 그램)
                        mode = SearchMode.Auto;
                    }

                    // Returning here leaves the existing results unchanged while migration is
                    // still running.
                    if (_db == null)
                    {
                        // 아직 migration 이 안 끝났으니 SearchResults.Clear() 하지 말고 바로 리턴
                        return;
                    }
                    
                    // Always fetches page 0, since _currentPage was just reset; case sensitivity
                    // is read from the settings at the moment of the query.
                    var (rows, hasMore) = await _db.SearchAsync(
                        _curSearchText,
                        _currentPage,
                        PageSize,
                        SettingManager.Instance.Setting.IsCaseSensitive,
                        mode,
                        token
                    ).ConfigureAwait(false);


                    // Skips the dispatcher hop when a newer search has already started.
                    if (token.IsCancellationRequested) return;
                    // 6) ★ UI 단일 블록에서 ‘한 번만’ 리스트 갱신 ★
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        // Checked again on the UI thread, because cancellation or a cleared query
                        // can happen between the fetch and this callback.
                        if (token.IsCancellationRequested || string.IsNullOrWhiteSpace(_curSearchText)) return;

                        // 1) 기존 결과 비우기
                        SearchResults.Clear();

                        // The placeholder is only added inside this branch, so an empty page never
                        // shows a lone load-more row.
                        if (rows.Count > 0)
                        {
                            // 2) 새로 받은 페이지(rows)를 컬렉션에 추가
                            foreach (var row in rows)
                            {
                                // Each row starts its own fire-and-forget icon task; the icon is
                                // set on the row even if that row is later cleared from the list.
                                var vm = new MftRecordViewModel(row);
                                SearchResults.Add(vm);

                                if (this._onService == true)
                                {
                                    // 아이콘 로드를 백그라운드로 분리
                                    _ = Task.Run(async () =>
                                    {
                                        // Waits for one of the 8 slots before loading.
                                        await _iconSemaphore.WaitAsync();
                                        try
                                        {
                                            // 아이콘 로드 시간 측정
                                            long iconStart = Stopwatch.GetTimestamp();
                                            var icon = await FileManager.GetCachedIconAsync(vm.FullPath);

                                            // Converts Stopwatch ticks to milliseconds: 30,000
                                            // ticks at a 10 MHz frequency → 3 ms.
                                            double iconMs = (Stopwatch.GetTimestamp() - iconStart) / (double)Stopwatch.Frequency * 1000;
                                            Debug.WriteLine($"FileManager.GetCachedIconAsync(vm.Path.. iconMs ={iconMs}");
                                            // UI 스레드에서 바인딩 프로퍼티 업데이트
                                            Application.Current.Dispatcher.Invoke(() => vm.Icon = icon,
                                                                                 DispatcherPriority.Background);
                                        }
                                        finally
                                        {
                                            // Released in finally, so an icon load that throws
                                            // still frees its slot.
                                            _iconSemaphore.Release();
                                        }
                                    });
                                }
                            }

                            // 3) 더 보여줄 페이지가 있으면 PlaceholderViewModel 추가
                            if (hasMore)
                                SearchResults.Add(new LoadMoreViewModel(this.LoadMoreCommand));
                        }

                        // 4) 상태 갱신
                        this.HasMoreResults = hasMore;
                        // Counts the placeholder too, but the placeholder only exists when real
                        // rows were added.
                        this.HasSearchResult = SearchResults.Count > 0;
                        this.ShowHideSearchResult = true;
                        OnPropertyChanged(nameof(HasMoreResults));

                        // Overrides the true set just above, so the result area is hidden when
                        // nothing was found.
                        if (SearchResults.Count <= 0)
                            this.ShowHideSearchResult = false;

                        // 5) 첫 항목 선택 및 키워드 힌트 갱신
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Queued at Background priority, so it runs after this Send-priority
                            // block has finished; this selects the first row and refreshes the
                            // detail pane.
                            if (SearchResults.Count > 0)
                                SelectedFile = SearchResults[0];

                            if (SearchResults.Count == 0)
                            {
                                // With no results in keyword mode the hint is hidden; with results
                                // it is shown.
                                if (kewordMode)
                                    ChangeKeywordHint(false);
                            }
                            else if (kewordMode)
                            {
                                ChangeKeywordHint(true);
                            }
                        }), DispatcherPriority.Background);
                    }, DispatcherPriority.Send);
                }
                catch (Exception ex) when (ex is OperationCanceledException or TaskCanceledException)
                {
                    // 정상적인 취소
                }
                catch (Exception)
                {
                }
            });
        }


        /// <summary>
        /// Appends the next page of the current query. It depends on SearchFilter having set
        /// _curSearchText, _searchCts and HasMoreResults, and it does nothing once a search has
        /// reported no further pages.
        /// </summary>
        public async Task LoadMoreAsync()
        {
            // Cleared by every new search and by an empty query, and set only from the hasMore
            // flag of a fetched page.
            if (HasMoreResults == false) return;

            if (_db == null)
            {

                return;
            }

            // 1) 다음 페이지 번호 계산
            int nextPage = _currentPage + 1;

            // 2) 동일 검색어 재사용
            var token = _searchCts?.Token ?? CancellationToken.None;

            // This mode ladder must stay identical to the one in SearchFilter; otherwise later
            // pages would be queried in a different mode from page 0.
            try
            {
                // ─── 검색 모드 판단 (SearchFilter과 동일) ───
                SearchMode mode;
                if (ChoseongOnlyRegex.IsMatch(_curSearchText))
                {
                    mode = SearchMode.Initials;
                }
                else if (ContainsChoseong(_curSearchText) && ContainsHangul(_curSearchText))
                {
                    mode = SearchMode.Mixed;
                }
                else if (_curSearchText.StartsWith("."))
                {
                    mode = SearchMode.Extension;
                }
                else if (_curSearchText.StartsWith("path:"))
                {
                    mode = SearchMode.PathHash;
                }
                else
                {
                    mode = SearchMode.Auto;
                }

                // 3) 다음 페이지 데이터 가져오기
                var (rows, hasMore) = await _db.SearchAsync(
                    _curSearchText,
                    nextPage,
                    PageSize,
                    SettingManager.Instance.Setting.IsCaseSensitive,
                    mode,
                    token
                ).ConfigureAwait(false);


                // Checked again on the UI thread below, so a page fetched just before a new
                // search is not appended to the new results.
                if (token.IsCancellationRequested) return;

                // 4) UI에 append
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Dropped if a new search started while this page was being fetched.
                    if (token.IsCancellationRequested) return;

                    // ---- 선택 항목 보존 ----
                    int oldIndex = -1;
                    // The index is recorded before the placeholder is removed, so it still points
                    // at the same row afterwards.
                    if (SearchResults.Count > 0 && SelectedFile != null)
                        oldIndex = SearchResults.IndexOf(SelectedFile);

                    // ─── 1) 기존에 ‘Load more…’ 플레이스홀더가 있으면 제거 ───
                    var existingLoadMore = SearchResults.LastOrDefault() as LoadMoreViewModel;
                    // Only a placeholder in the last position is removed; it is added back below
                    // if more pages remain.
                    if (existingLoadMore is not null)
                        SearchResults.Remove(existingLoadMore);

                    // ─── 2) 새로 불러온 한 페이지(rows)를 컬렉션에 추가 ───
                    foreach (var row in rows)
                    {
                        // Icons for appended rows follow the same throttled background path as in
                        // SearchFilter.
                        var vm = new MftRecordViewModel(row);

                        SearchResults.Add(vm);
                        if (this._onService == true)
                        {
                            _ = Task.Run(async () =>
                            {
                                await _iconSemaphore.WaitAsync();
                                try
                                {
                                    // 아이콘 로드 시간 측정
                                    long iconStart = Stopwatch.GetTimestamp();
                                    var icon = await FileManager.GetCachedIconAsync(vm.FullPath);

                                    double iconMs = (Stopwatch.GetTimestamp() - iconStart) / (double)Stopwatch.Frequency * 1000;
                                    Debug.WriteLine($"FileManager.GetCachedIconAsync(vm.Path.. iconMs ={iconMs}");
                                    // UI 스레드에서 바인딩 프로퍼티 업데이트
                                    Application.Current.Dispatcher.Invoke(() => vm.Icon = icon,
                                                                         DispatcherPriority.Background);
                                }
                                finally
                                {
                                    _iconSemaphore.Release();
                                }
                            });
                        }
                    }

                    // ─── 3) hasMore 여부에 따라 ‘더 불러오기’ 플레이스홀더를 다시 추가 ───
                    if (hasMore)
                        SearchResults.Add(new LoadMoreViewModel(LoadMoreCommand));

                    // Set from the new page, so the command stops fetching once the database
                    // reports no further rows.
                    HasMoreResults = hasMore;

                    // 4) 페이지 번호 갱신
                    _currentPage = nextPage;
                    OnPropertyChanged(nameof(HasMoreResults));

                    // 먼저 ‘기존에 선택돼 있었던 행’이 여전히 컬렉션에 존재하면
                    // 컬렉션 그 인덱스에 위치한 객체로 SelectedFile을 설정
                    if (oldIndex >= 0 && oldIndex < SearchResults.Count)
                    {
                        // Example: with row 99 of the first page selected, the placeholder at
                        // index 100 is removed and 100 rows are appended, so index 99 is still the
                        // same row.
                        SelectedFile = SearchResults[oldIndex];
                    }
                    else
                    {
                        // 아니면 새로 불러온 첫 번째 row로 선택
                        var firstNew = rows.FirstOrDefault();
                        // If rows is empty, firstNew is the default record, whose Reference 0
                        // matches no row, so nothing is selected.
                        SelectedFile = SearchResults
                                        .FirstOrDefault(x => x?.Reference == firstNew.Reference);
                    }
                }, DispatcherPriority.Background);
            }
            catch (Exception ex) when (ex is OperationCanceledException or TaskCanceledException)
            {
                // 취소된 경우: 무시
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each tick empties the whole queue on the dispatcher thread, so an icon arrives at most
        /// about 100 ms after it is queued.
        /// </summary>
        private static DispatcherTimer CreateBatchTimer()
        {
            // 100ms 주기로 큐에 쌓인 아이콘 할당
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            timer.Tick += (s, e) =>
            {
                while (_iconQueue.TryDequeue(out var item))
                    item.vm.Icon = item.icon;
            };
            timer.Start();
            return timer;
        }

        public enum AlwaysOnTopMode { Off, Always, WhileSearching }

        /// <summary>
        /// Opens the engine on "&lt;ProgramName&gt;.db" in the app data folder; from then on
        /// searches reach the database.
        /// </summary>
        public void LoadDataBase()
        {
            string dbPath = Path.Combine(LocalPaths.AppDataFolderPath, $"{EnvConfig.ProgramName}.db");
            _db = new DbSearchEngine(dbPath);
        }

        /// <summary>
        /// Every report sets the localized running message and the progress value and marks
        /// migration as active.
        /// </summary>
        public void MigrationStatus(int phase, int value)
        {
            this.MigrationMessage = CoreLanguageManager.Instance.GetLocalizedString("Migration_Run");
            this.MigrationProgressValue = value;
            isMigrationing = true;
            // Progress is reported on a 0–100 scale, and completion is a value of 100; only at
            // exactly 100 does the search database get opened.
            if (value == 100)
            {
                // The completion message is a literal, unlike the localized running message.
                this.MigrationMessage = "Migration Complete";
                this.IsMigration = false;
                isMigrationing = false;
                LoadDataBase();
            }
        }


        public void FullScan(string driveLetter, string volumeGuid)
        {
        }



        public void Dispose()
        {
            _searchSubscription?.Dispose();
        }

        /// <summary>
        /// Anything that is not a CommandItem is hidden, and so is any command whose IsVisible is
        /// false.
        /// </summary>
        private bool FilterVisibleItems(object obj)
        {
            if (obj is not CommandItem item) return false;
            return item.IsVisible;
        }

        /// <summary>
        /// Refresh reruns FilterVisibleItems, so visibility changes in the settings show up in the
        /// command list.
        /// </summary>
        public void ReloadSettings()
        {
            ShowCommands = SettingManager.Instance.Setting.ShowCommands;
            this.MainCommandsView.Refresh();
        }

        public ICollectionView MainCommandsView { get; }

        /// <summary>
        /// Must be constructed on a thread with a SynchronizationContext (the UI thread), because
        /// the pipeline hands SearchFilter to that context.
        /// </summary>
        public MainViewModel(bool onService)
        {
            this._onService = onService;

            // RX 파이프라인 초기화
            _searchSubscription = _searchInputStream
                .Throttle(TimeSpan.FromMilliseconds(800))        // 800 ms 동안 추가 입력이 없을 때만 실행
                .DistinctUntilChanged()
                .ObserveOn(SynchronizationContext.Current!)
                .Subscribe((keyword) => { SearchFilter(keyword); });

            // The command view wraps the shared settings command list, filtered to the visible
            // entries.
            ShowCommands = SettingManager.Instance.Setting.ShowCommands;
            MainCommandsView = CollectionViewSource.GetDefaultView(SettingManager.Instance.Commands);
            MainCommandsView.Filter = FilterVisibleItems;
            OnPropertyChanged();
        }

        /// <summary>
        /// Returns true only when the input is an existing file or folder and the shell launch did
        /// not throw; anything else returns false.
        /// </summary>
        public bool TryExecute_Explorer(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return false;

            try
            {
                // 3-1) 탐색기(File/Folder) 모드
                bool isFile = System.IO.File.Exists(input);
                bool isFolder = System.IO.Directory.Exists(input);

                if (isFile || isFolder)
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = input,
                        UseShellExecute = true
                    });
                    // Logged only after a successful launch, since a throw from Process.Start
                    // jumps to the catch.
                    LogHelper.LoggingAsync(EventTypeEnum.EzFinder, EventNameEnum_ezFinder.ExplorerStart
                                     , new MetaDataCoreFeatureEzFinderModel(TriggerSourceEnum.Manual));
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                // 유효하지 않은 흐름
                return false;
            }
        }

        /// <summary>
        /// Splits at the first space into key and query, e.g. "g mystery" → key "g", query
        /// "mystery". A single word such as "g" yields one part and returns false.
        /// </summary>
        public bool TryExecute_Keyword(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return false;

            try
            {
                // 3-1) 키워드(명령어) 모드
                //    형식: "<command> <쿼리>" → 예: "g mystery"
                var parts = input.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2)
                {
                    // search.json에 매핑된 명령어가 아니면 무시
                    return false;
                }

                var commandKey = parts[0];

                var query = parts[1];

                // search.json에서 commandKey 일치하는 항목 찾기 (대소문자 무시)
                var entry = SettingManager.Instance.Commands
                                         .FirstOrDefault(s => s.CommandKey.Equals(commandKey, StringComparison.OrdinalIgnoreCase));

                if (entry is null)
                {
                    // search.json에 매핑된 명령어 아니면 무시
                    return false;
                }

                // A matching entry returns true whether or not it is a URL entry.
                if (entry.IsUrl)
                {
                    // The query is escaped first: "a b" becomes "a%20b", which replaces {0} if the
                    // template contains it and is appended otherwise.
                    string urlTemplate = entry.SearchUrl;
                    // "{0}"이 포함되어 있으면 format, 아니면 뒤에 이어붙임
                    string url = urlTemplate.Contains("{0}")
                                 ? string.Format(urlTemplate, Uri.EscapeDataString(query))
                                 : urlTemplate + Uri.EscapeDataString(query);
                    try
                    {
                        // A failed launch is swallowed; the event is still logged and the method
                        // still returns true.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = url,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception)
                    {
                    }



                    LogHelper.LoggingAsync(EventTypeEnum.EzFinder, EventNameEnum_ezFinder.KeywordSearchStart
                                        , new MetaDataCoreFeatureEzFinderModel(TriggerSourceEnum.Manual));
                }

                return true;
            }
            catch (Exception)
            {
                // 유효하지 않은 흐름
                return false;
            }
        }

        public void ChangeKeywordHint(bool isShow)
        {
            this.ShowSearchKeywordHint = isShow;
        }


        //왜 Lazy WPF ResourceDictionary 바인딩 한계로 실시간 언어변경이 안돼서 XAML에 표시할 언어를 string 이나 바인딩 리소스로 할경우 실시간 표시가 안되고
        //무조건 처음에 로딩한 언어로 고정 되니가 폴백 방식으로 처리
        // ViewModel
        public string LabelFileSize
            => Application.Current.TryFindResource("Detail_File_Size") as string ?? "";
        /// <summary>
        /// Looked up on every read; a missing resource gives an empty string.
        /// </summary>
        public string LabelFileModified
            => Application.Current.TryFindResource("Detail_File_LastModified") as string ?? "";
    }

}
