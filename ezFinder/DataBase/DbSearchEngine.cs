using ezFinder.Models;
using Microsoft.Data.Sqlite;
using System.Data;

namespace ezFinder.DataBase;

/// <summary>
/// Read-only search over the indexed file records. One connection is opened in the constructor and
/// kept until Dispose, and every query in this class runs on it.
/// </summary>
public sealed class DbSearchEngine : IDisposable
{
	private readonly string _dbPath;
	private readonly SqliteConnection _connect;
	public DbSearchEngine(string dbPath)
	{
		_dbPath = dbPath ?? throw new ArgumentNullException(nameof(dbPath));
		// Mode=ReadOnly means this class never writes to the database. Each query filters on the
		// is_deleted flag instead of relying on rows being removed.
		_connect = new SqliteConnection($"Data Source={_dbPath};Mode=ReadOnly;");
		_connect.Open();
		using (var cmd = _connect.CreateCommand())
		{
			cmd.CommandText = @"
                PRAGMA journal_mode = WAL;
                PRAGMA synchronous = NORMAL;
                PRAGMA temp_store = MEMORY;
                PRAGMA mmap_size = 268435456;      -- 256MB
                PRAGMA cache_size = -200000;       -- 200MB
                PRAGMA locking_mode = NORMAL;
                PRAGMA page_size = 4096;
                PRAGMA optimize;
            ";
			cmd.ExecuteNonQuery();
		}
	}
	public void Dispose() => _connect?.Dispose();

	/// <summary>
	/// DB 검색 메인
	/// </summary>
	public async Task<(List<MftRecord> Rows, bool HasMore)> SearchAsync(
	string text,
	int pageIndex,
	int pageSize,
	bool isCaseSensitive,
	SearchMode mode,
	CancellationToken ct)
	{
		var results = new List<MftRecord>();

		if (string.IsNullOrWhiteSpace(text))
			return (results, false);

		// Initials, Extension and Auto receive the lowercased needle unless the search is
		// case-sensitive. Mixed and PathHash always receive the raw text.
		string needle = isCaseSensitive ? text : text.ToLowerInvariant();

		switch (mode)
		{
			case SearchMode.Mixed:
				results = await RunMixedWithSubstringAsync(text, pageIndex, pageSize, ct);
				break;

			case SearchMode.Initials:
				results = await RunInitialsWithSubstringAsync(needle, pageIndex, pageSize, ct);
				break;

			case SearchMode.Extension:
				results = await RunExtensionAsync(needle, pageIndex, pageSize, ct);
				break;

			case SearchMode.PathHash:
				results = await RunPathHashAsync(text, pageIndex, pageSize, ct);
				break;

			case SearchMode.Auto:
			default:
				results = await RunFtsAndSubstringAsync(needle, pageIndex, pageSize, isCaseSensitive, ct);
				break;
		}

		// ✅ HasMore 판정
		bool hasMore = results.Count > pageSize;
		if (hasMore)
			results.RemoveAt(results.Count - 1); // 초과된 1개는 UI에서 쓰지 않음

		return (results, hasMore);
	}

	// kind = 0 → 접두어 검색
	private async Task<List<MftRecord>> RunPrefixAndSubstringAsync(
		string needle,
		int pageIndex,
		int pageSize,
		bool isCaseSensitive,
		CancellationToken ct)
	{
		var results = new List<MftRecord>();
		var seen = new HashSet<long>();
		// The case-sensitive search compares against file_name and the insensitive one against
		// file_name_lc, so the needle must already match that column's casing.
		string colName = isCaseSensitive ? "file_name" : "file_name_lc";

		// 앞부분 검색 (정렬 push-down)
		string next = NextString(needle);

		using (var cmd = _connect.CreateCommand())
		{
			cmd.CommandText = $@"
                SELECT m.*, p.full_path
                FROM MftRecords AS m
                LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                WHERE m.is_deleted = 0
                  AND (m.is_hidden & (1|2|8)) = 0
                  AND m.{colName} >= @needle
                  AND m.{colName} < @needleNext
                ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                LIMIT @limit";
			cmd.Parameters.AddWithValue("@needle", needle);
			cmd.Parameters.AddWithValue("@needleNext", next);
			// Ranking and paging happen in memory afterwards, so the query fetches every page up
			// to the requested one plus one more. For example, pageSize 50 and pageIndex 1 gives
			// LIMIT 150.
			cmd.Parameters.AddWithValue("@limit", pageSize * (pageIndex + 2));

			using var reader = await cmd.ExecuteReaderAsync(ct);
			while (await reader.ReadAsync(ct))
			{
				var rec = MftRecordMapper.ReadMftRecord(reader);
				if (seen.Add(rec.Id)) results.Add(rec);
			}
		}

		// 포함(부분) 검색 - 300ms 타임아웃
		using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
		{
			// The substring pass has a 300 ms budget. If it is cancelled, whether by this timer or
			// by the caller, reading stops and the rows read so far are kept.
			cts.CancelAfter(300);
			string query;

			// ✅ 한글 + 영어 혼합인지 검사
			bool hasKor = needle.Any(ch => ch >= 0xAC00 && ch <= 0xD7A3);
			bool hasEng = needle.Any(ch => (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z'));

			if (hasKor && hasEng)
			{
				// 혼합형일 때는 like 대신 instr() 사용
				query = @"
                        SELECT m.*, p.full_path
                        FROM MftRecords AS m
                        LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                        WHERE m.is_deleted = 0
                          AND (m.is_hidden & (1|2|8)) = 0
                          AND instr(m.file_name_lc, @needle) > 0
                          AND m.file_name_lc NOT LIKE @needle || '%'
                        ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                        LIMIT @limit";
			}
			else if (hasKor)
			{
				query = @"
                        SELECT m.*, p.full_path
                        FROM MftRecords AS m
                        LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                        WHERE m.is_deleted = 0
                          AND (m.is_hidden & (1|2|8)) = 0
                          AND instr(m.file_name_lc, @needle) > 0
                          AND m.file_name_lc NOT LIKE @needle || '%'
                        ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                        LIMIT @limit";
			}
			else
			{
				query = @"
                        SELECT m.*, p.full_path
                        FROM MftRecords AS m
                        LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                        WHERE m.is_deleted = 0
                          AND (m.is_hidden & (1|2|8)) = 0
                          AND m.file_name_lc LIKE '%' || @needle || '%'
                          AND m.file_name_lc NOT LIKE @needle || '%'
                        ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                        LIMIT @limit";
			}

			using (var cmd = _connect.CreateCommand())
			{
				cmd.CommandText = query;
				cmd.Parameters.AddWithValue("@needle", needle);
				cmd.Parameters.AddWithValue("@limit", pageSize * (pageIndex + 2));

				try
				{
					using var reader = await cmd.ExecuteReaderAsync(cts.Token);
					while (await reader.ReadAsync(cts.Token))
					{
						var rec = MftRecordMapper.ReadMftRecord(reader);
						// The seen set removes records found by both passes, keyed by record Id.
						if (seen.Add(rec.Id)) results.Add(rec);
					}
				}
				catch (OperationCanceledException) { }
			}
		}

		// Order by: startsWith → length → lexicographical → pageIndex offset
		var paged = results
			.OrderBy(r => r.FileNameLc.StartsWith(needle) ? 0 : 1)		// 0 = startsWith, 1 = substring
			.ThenBy(r => r.FileNameLen)									// 짧은 파일명 우선
			.ThenBy(r => r.FileNameLc)									// 사전순
			.Skip(pageIndex * pageSize)
			.Take(pageSize + 1)
			.ToList();

		return paged;
	}

	// kind = 1 → FTS5 검색
	private async Task<List<MftRecord>> RunFtsAndSubstringAsync(
		string needle,
		int pageIndex,
		int pageSize,
		bool isCaseSensitive,
		CancellationToken ct)
	{
		var results = new List<MftRecord>();
		var seen = new HashSet<long>(); // 중복 제거를 위한 집합

		string safeNeedle = StripSearchSymbols(needle);

		string ftsQuery = @"
                    SELECT m.*, p.full_path
                    FROM (
                        SELECT rowid 
                        FROM FtsRecords 
                        WHERE FtsRecords MATCH @fts
                    ) f
                    JOIN MftRecords m ON m.id = f.rowid
                    LEFT JOIN PathCache p ON m.path_cache_id = p.id
                    WHERE m.is_deleted = 0
                        AND (m.is_hidden & (1|2|8)) = 0
                    ORDER BY m.mtime DESC, m.file_name_lc
                    LIMIT @limit;
                ";

		// 1️⃣ FTS (특수문자는 그대로)
		using (var cmd = _connect.CreateCommand())
		{
			cmd.CommandText = ftsQuery;
			// The needle is quoted as one FTS5 phrase and the trailing * makes it a prefix query.
			// A quote character inside the needle is doubled, as FTS5 strings escape it.
			cmd.Parameters.AddWithValue("@fts", "\"" + needle.Replace("\"", "\"\"") + "\"" + "*");
			cmd.Parameters.AddWithValue("@limit", pageSize * (pageIndex + 2));
			{
				try
				{
					using var reader = await cmd.ExecuteReaderAsync(ct);
					while (await reader.ReadAsync(ct))
					{
						var rec = MftRecordMapper.ReadMftRecord(reader);
						if (seen.Add(rec.Id)) results.Add(rec);
					}
				}
				catch (SqliteException)
				{
				}
			}
		}
		// 2️⃣ SUBSTRING (FTS 실패 또는 결과 부족 시)
		if (string.IsNullOrEmpty(safeNeedle) || pageIndex > 0 && results.Count <= pageSize * (pageIndex + 1) || pageIndex == 0 && results.Count <= pageSize)
		{
			string subQuery = @"
                    SELECT m.*, p.full_path 
                    FROM MftRecords AS m
                    LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                    WHERE m.is_deleted=0
                    AND (m.is_hidden & (1|2|8)) = 0
                    AND m.file_name_lc LIKE @pattern
                    AND m.file_name_lc NOT LIKE @prefix
                    ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                    LIMIT @limit";

			using (var cmd = _connect.CreateCommand())
			{
				cmd.CommandText = subQuery;
				cmd.Parameters.AddWithValue("@pattern", "%" + needle + "%");
				cmd.Parameters.AddWithValue("@prefix", needle + "%");
				cmd.Parameters.AddWithValue("@limit", pageSize * (pageIndex + 2));
				using var reader = await cmd.ExecuteReaderAsync(ct);
				while (await reader.ReadAsync(ct))
				{
					var rec = MftRecordMapper.ReadMftRecord(reader);
					if (seen.Add(rec.Id)) results.Add(rec);
				}
			}
		}

		// Order by: startsWith → length → lexicographical → pageIndex offset
		var paged = results
			.OrderBy(r => r.FileNameLc.StartsWith(needle) ? 0 : 1)      // 0 = startsWith, 1 = substring
			.ThenBy(r => r.FileNameLen)                                 // 짧은 파일명 우선
			.ThenBy(r => r.FileNameLc)                                  // 사전순
			.Skip(pageIndex * pageSize)
			.Take(pageSize + 1)
			.ToList();

		return paged;
	}

	// kind = 2 → 초성 검색
	private async Task<List<MftRecord>> RunInitialsWithSubstringAsync(
		string needle,
		int pageIndex,
		int pageSize,
		CancellationToken ct)
	{
		var results = new List<MftRecord>();
		var seen = new HashSet<long>();

		// The upper bound is the needle with its last initial moved to the next one, so
		// initials_lc in [needle, next) starts with the needle.
		string next = NextInitialString(needle);

		// 1️⃣ Prefix 검색 (자모 단위)
		using (var cmd = _connect.CreateCommand())
		{
			cmd.CommandText = @"
                SELECT m.*, p.full_path 
                FROM MftRecords AS m
                LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                WHERE m.is_deleted = 0
                  AND (m.is_hidden & (1|2|8)) = 0
                  AND m.initials_lc >= @init
                  AND m.initials_lc < @next
                ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                LIMIT @limit";
			cmd.Parameters.AddWithValue("@init", needle);
			cmd.Parameters.AddWithValue("@next", next);
			cmd.Parameters.AddWithValue("@limit", pageSize * (pageIndex + 2));

			using var reader = await cmd.ExecuteReaderAsync(ct);
			while (await reader.ReadAsync(ct))
			{
				var rec = MftRecordMapper.ReadMftRecord(reader);
				if (seen.Add(rec.Id)) results.Add(rec);
			}
		}

		// 2️⃣ Substring 검색 (자모 내부 포함)
		using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
		{
			cts.CancelAfter(300);
			using (var cmd = _connect.CreateCommand())
			{
				cmd.CommandText = @"
                    SELECT m.*, p.full_path
                    FROM MftRecords AS m
                    LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                    WHERE m.is_deleted=0
                      AND (m.is_hidden & (1|2|8)) = 0
                      AND m.initials_lc LIKE '%' || @needle || '%'
                    ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                    LIMIT @limit";
				cmd.Parameters.AddWithValue("@needle", needle);
				// Like the prefix pass, every page up to the requested one plus one more, since
				// the pages are cut from both passes together below.
				cmd.Parameters.AddWithValue("@limit", pageSize * (pageIndex + 2));

				try
				{
					using var reader = await cmd.ExecuteReaderAsync(cts.Token);
					while (await reader.ReadAsync(cts.Token))
					{
						var rec = MftRecordMapper.ReadMftRecord(reader);
						if (seen.Add(rec.Id)) results.Add(rec);
					}
				}
				catch (OperationCanceledException) { }
			}
		}

		// Order by: startsWith → length → lexicographical → pageIndex offset
		var paged = results
			.OrderBy(r => r.InitialsLc.StartsWith(needle) ? 0 : 1)   // 0 = startsWith, 1 = substring
			.ThenBy(r => r.FileNameLen)                                 // 짧은 파일명 우선
			.ThenBy(r => r.FileNameLc)                                  // 사전순
			.Skip(pageIndex * pageSize)
			.Take(pageSize + 1)
			.ToList();

		return paged;
	}

	// kind = 4 → 혼합 검색 (파일명 + 초성)
	private async Task<List<MftRecord>> RunMixedWithSubstringAsync(
		string text,
		int pageIndex,
		int pageSize,
		CancellationToken ct)
	{
		var results = new List<MftRecord>();
		var seen = new HashSet<long>();

		// pattern 분리: [파일명 part][초성 part]
		SplitMixedParts(text, out string filePart, out string initPart, out bool fileFirst);

		string nextFile = string.IsNullOrEmpty(filePart) ? filePart : NextString(filePart);
		// The part typed first bounds the range of its own column, and the other part is matched
		// right after it in the other column: "연말ㅈ" is file names from "연말" with initials going
		// on with "ㅈ", "ㅇㅁ정" is initials from "ㅇㅁ" with file names going on with "정".
		string leadCol = fileFirst ? "file_name_lc" : "initials_lc", tailCol = fileFirst ? "initials_lc" : "file_name_lc";

		// 1️⃣ Prefix 검색 (파일명 + 초성 동시에 일치)
		using (var cmd = _connect.CreateCommand())
		{
			cmd.CommandText = $@"
                SELECT m.*, p.full_path
                FROM MftRecords AS m
                LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                WHERE m.is_deleted=0
                  AND (m.is_hidden & (1|2|8)) = 0
                  AND m.{leadCol} >= @lead
                  AND m.{leadCol} < @leadNext
                  AND substr(m.{tailCol}, length(@lead)+1, length(@tail)) = @tail
                ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                LIMIT @limit";
			cmd.Parameters.AddWithValue("@lead", fileFirst ? filePart : initPart);
			cmd.Parameters.AddWithValue("@leadNext", fileFirst ? nextFile : NextInitialString(initPart));
			cmd.Parameters.AddWithValue("@tail", fileFirst ? initPart : filePart);
			cmd.Parameters.AddWithValue("@limit", pageSize * (pageIndex + 2));

			using var reader = await cmd.ExecuteReaderAsync(ct);
			while (await reader.ReadAsync(ct))
			{
				var rec = MftRecordMapper.ReadMftRecord(reader);
				if (seen.Add(rec.Id)) results.Add(rec);
			}
		}

		// 2️⃣ Substring 검색 (초성 일부 포함, 300ms 제한)
		using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
		{
			cts.CancelAfter(300);
			using (var cmd = _connect.CreateCommand())
			{
				cmd.CommandText = @"
                    SELECT m.*, p.full_path
                    FROM MftRecords AS m
                    LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                    WHERE m.is_deleted=0
                      AND (m.is_hidden & (1|2|8)) = 0
                      AND instr(m.initials_lc, @needle) > 0
                    ORDER BY m.mtime DESC, m.file_name_len, m.file_name_lc
                    LIMIT @limit";
				// The substring pass looks for the whole raw text inside initials_lc, not just
				// initPart.
				cmd.Parameters.AddWithValue("@needle", text);
				cmd.Parameters.AddWithValue("@limit", pageSize * (pageIndex + 2));

				try
				{
					using var reader = await cmd.ExecuteReaderAsync(cts.Token);
					while (await reader.ReadAsync(cts.Token))
					{
						var rec = MftRecordMapper.ReadMftRecord(reader);
						if (seen.Add(rec.Id)) results.Add(rec);
					}
				}
				catch (OperationCanceledException) { }
			}
		}

		// Order by: startsWith → length → lexicographical → pageIndex offset
		var paged = results
			.OrderBy(r => r.InitialsLc.StartsWith(text) ? 0 : 1)        // 0 = startsWith, 1 = substring
			.ThenBy(r => r.FileNameLen)                                 // 짧은 파일명 우선
			.ThenBy(r => r.FileNameLc)                                  // 사전순
			.Skip(pageIndex * pageSize)
			.Take(pageSize + 1)
			.ToList();
		return paged;
	}

	// kind = 6 → 확장자 검색
	private async Task<List<MftRecord>> RunExtensionAsync(
		string needle,
		int pageIndex,
		int pageSize,
		CancellationToken ct)
	{
		using var cmd = _connect.CreateCommand();
		cmd.CommandText = @"
                SELECT m.*, p.full_path
                FROM MftRecords AS m
                LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                WHERE m.is_deleted = 0
                  AND (m.is_hidden & (1|2|8)) = 0
                  AND m.ext_lc = @ext
                ORDER BY m.mtime DESC, m.file_name_lc
                LIMIT @take OFFSET @offset";

		cmd.Parameters.AddWithValue("@ext", needle);
		// For example, pageSize 50 and pageIndex 2 gives OFFSET 100 and take 51.
		cmd.Parameters.AddWithValue("@take", pageSize + 1);
		cmd.Parameters.AddWithValue("@offset", pageIndex * pageSize);

		var list = new List<MftRecord>();

		using var reader = await cmd.ExecuteReaderAsync(ct);
		while (await reader.ReadAsync(ct))
		{
			list.Add(MftRecordMapper.ReadMftRecord(reader));
		}

		return list;
	}

	// kind = 8 → Path Hash 기반 검색 (폴더/전체 경로)
	private async Task<List<MftRecord>> RunPathHashAsync(
		string text,
		int pageIndex,
		int pageSize,
		CancellationToken ct)
	{
		long hash = CalcPathHash(text);

		using var cmd = _connect.CreateCommand();
		cmd.CommandText = @"
                SELECT m.*, p.full_path
                FROM MftRecords AS m
                LEFT JOIN PathCache AS p ON m.path_cache_id = p.id
                WHERE m.is_deleted = 0
                  AND (m.is_hidden & (1|2|8)) = 0
                  AND m.path_hash = @hash
                ORDER BY m.mtime DESC, m.file_name_lc
                LIMIT @take OFFSET @offset";

		cmd.Parameters.AddWithValue("@hash", hash);
		cmd.Parameters.AddWithValue("@take", pageSize + 1);
		cmd.Parameters.AddWithValue("@offset", pageIndex * pageSize);

		var list = new List<MftRecord>();

		using var reader = await cmd.ExecuteReaderAsync(ct);
		while (await reader.ReadAsync(ct))
		{
			list.Add(MftRecordMapper.ReadMftRecord(reader));
		}

		return list;
	}




	/// <summary>
	/// Returns the exclusive upper bound for a prefix range by incrementing the last character. An
	/// empty input comes back unchanged.
	/// </summary>
	static string NextString(string s)
	{
		if (string.IsNullOrEmpty(s)) return s;
		var chars = s.ToCharArray();
		// When the last character is 0xD7A3, the last Hangul syllable, the bound ends in the code
		// point after it, so longer names that start with s stay below the bound.
		if (chars[chars.Length - 1] == 0xD7A3)
		{
			return s.Substring(0, s.Length - 1) + '\uD7A4';
		}
		chars[chars.Length - 1]++;
		return new string(chars);
	}

	static string NextInitialString(string s)
	{
		if (string.IsNullOrEmpty(s)) return s;

		// 마지막 글자를 다음 자모로 변경
		char lastChar = GetNextInitial(s[s.Length - 1]);
		return s.Substring(0, s.Length - 1) + lastChar;
	}

	/// <summary>
	/// Hashes the folder path after the "path:" prefix with PathHash, the same stable hash the
	/// service stores in path_hash.
	/// </summary>
	static long CalcPathHash(string path)
	{
		// 간단한 해시: 파일 경로 문자열 → long
		return Shared.IPC.PathHash.Of(path.Substring("path:".Length));
	}

	/// <summary>
	/// Every character moves up one code point, so the range [needle, next) holds only initials
	/// that start with the needle: ㄱ stops before ㄲ, and ㅎ before the vowels.
	/// </summary>
	static char GetNextInitial(char ch)
	{
		return ch switch
		{
			'ㄱ' => 'ㄲ',
			'ㄴ' => 'ㄵ',
			'ㄷ' => 'ㄸ',
			'ㄹ' => 'ㄺ',
			'ㅁ' => 'ㅂ',
			'ㅂ' => 'ㅃ',
			'ㅅ' => 'ㅆ',
			'ㅇ' => 'ㅈ',
			'ㅈ' => 'ㅉ',
			'ㅊ' => 'ㅋ',
			'ㅋ' => 'ㅌ',
			'ㅌ' => 'ㅍ',
			'ㅍ' => 'ㅎ',
			'ㅎ' => 'ㅏ',
			_ => (char)(ch + 1)
		};
	}

	/// <summary>
	/// 혼합 검색 패턴을 [파일명 part][초성 part]로 나누어 반환
	/// </summary>
	static void SplitMixedParts(string text, out string filePart, out string initPart, out bool fileFirst)
	{
		filePart = "";
		initPart = "";
		fileFirst = true;

		if (string.IsNullOrEmpty(text)) return;

		// 예: "연말_ㅅㅅ"
		// 또는 "ㅅㅅ_연말" 형태도 지원
		if (text[0] >= 0xAC00 && text[0] <= 0xD7A3)
		{
			// 파일명 부터 시작 → 초성 시작 지점 찾기
			int splitIndex = text.Length;
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				// 0x3131–0x314E is the range of Hangul compatibility consonants.
				if (ch >= 0x3131 && ch <= 0x314E) // 초성
				{
					splitIndex = i;
					break;
				}
			}
			filePart = text.Substring(0, splitIndex);
			initPart = text.Substring(splitIndex);
			fileFirst = true;
		}
		else
		{
			// 초성 부터 시작 → 파일명 시작 지점 찾기
			int splitIndex = text.Length;
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				if (ch >= 0xAC00 && ch <= 0xD7A3) // 파일명
				{
					splitIndex = i;
					break;
				}
			}
			initPart = text.Substring(0, splitIndex);
			filePart = text.Substring(splitIndex);
			fileFirst = false;
		}
	}

	/// <summary>
	/// ExcuteEngine 파일 이름 검색 문자열 수정
	/// </summary>
	internal static string StripSearchSymbols(string input)
	{
		if (string.IsNullOrWhiteSpace(input))
		{
			return string.Empty;
		}
		// 파일명 검색에는 불필요한 기호 제거 및 앞뒤 공백 제거
		var trimmed = input.Replace("\"", "")
						   .Replace("/", "")
						   .Replace("`", "")
						   .Replace("*", "")
						   .Replace(":", "")
						   .Replace("?", "")
						   .Replace("<", "")
						   .Replace(">", "")
						   .Trim();

		return trimmed;
	}
}
