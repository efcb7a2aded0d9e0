/*
 * Turns one row of a SQLite query result into an MftRecord, reading each column by the name held
 * in Col. ReadMftRecord does the per-column work and sends numeric and flag columns through the
 * SafeGet helpers, which turn SQL NULL or an unexpected value type into 0 or false; text columns
 * fall back to an empty string. The reader must already be positioned on a row, and the query must
 * return every column named in Col.
 */
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace ezFinder.Models
{
    /// <summary>
    /// SqliteDataReader → MftRecord 변환 + SELECT 컬럼명 상수
    /// </summary>
    public static class MftRecordMapper
    {
        /// <summary>
        /// Column names that ReadMftRecord looks up by name, so the SELECT must alias its output
        /// columns to exactly these strings.
        /// </summary>
        public static class Col
        {
            public const string Id = "id";
            public const string VolumeGuid = "volume_guid";
            public const string Reference = "reference";
            public const string ParentRef = "parent_ref";
            public const string FileName = "file_name";
            public const string FileNameLc = "file_name_lc";
            public const string FileNameLen = "file_name_len";
            public const string Initials = "initials";
            public const string InitialsLc = "initials_lc";
            public const string Ext = "ext";
            public const string ExtLc = "ext_lc";
            public const string IsDir = "is_dir";
            public const string IsDeleted = "is_deleted";
            public const string IsHidden = "is_hidden";
            public const string Reason = "reason";
            public const string Size = "size";
            public const string MTime = "mtime";
            public const string DriveLetter = "drive_letter";
            public const string PathCacheId = "path_cache_id";
            public const string FullPath = "full_path"; // JOIN 시 path_cache.full_path AS full_path
        }

        /// <summary>
        /// Every Col name must be present in the result, because GetOrdinal and the name indexer
        /// both throw for a missing column; a query without the path_cache join still needs a
        /// full_path column.
        /// </summary>
        public static MftRecord ReadMftRecord(SqliteDataReader reader)
        {
            // Stored as signed 64-bit integers and cast to ulong below, which keeps the bit
            // pattern: a stored -1 becomes 18446744073709551615.
            long rawReference = reader.GetInt64(reader.GetOrdinal(Col.Reference));
            long rawParentRef = reader.GetInt64(reader.GetOrdinal(Col.ParentRef));

            // Text columns use 'as string', so a NULL (read as DBNull) or a non-text value gives
            // an empty string instead of throwing.
            return new MftRecord(
                Id: reader.GetInt64(reader.GetOrdinal(Col.Id)),
                VolumeGuid: reader[Col.VolumeGuid] as string ?? string.Empty,
                Reference: (ulong)rawReference,
                ParentRef: (ulong)rawParentRef,
                FileName: reader[Col.FileName] as string ?? string.Empty,
                FileNameLc: reader[Col.FileNameLc] as string ?? string.Empty,
                FileNameLen: SafeGetInt(reader, Col.FileNameLen),
                Initials: reader[Col.Initials] as string ?? string.Empty,
                InitialsLc: reader[Col.InitialsLc] as string ?? string.Empty,
                Ext: reader[Col.Ext] as string ?? string.Empty,
                ExtLc: reader[Col.ExtLc] as string ?? string.Empty,
                IsDir: SafeGetBool(reader, Col.IsDir),
                IsDeleted: SafeGetBool(reader, Col.IsDeleted),
                IsHidden: SafeGetInt(reader, Col.IsHidden),
                Reason: SafeGetInt(reader, Col.Reason),
                Size: SafeGetInt64(reader, Col.Size),
                MTime: SafeGetInt64(reader, Col.MTime),
                DriveLetter: reader[Col.DriveLetter] as string ?? string.Empty,
                PathCacheId: SafeGetInt64(reader, Col.PathCacheId),
                FullPath: reader[Col.FullPath] as string ?? string.Empty
            );
        }

        // SQLite는 INTEGER 컬럼을 bool로 반환 불가. long(0/1)을 캐스팅
        // NULL은 false로 처리.
        private static bool SafeGetBool(SqliteDataReader r, string col)
        {
            // Integer, bool and text values are all accepted: long 2 gives true, text "TRUE" gives
            // true, and text "2" or DBNull gives false.
            var v = r[col];
            return v is long l ? l != 0
                 : v is int i  ? i != 0
                 : v is bool b ? b
                 : v is string s && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        // SQLite는 INTEGER 컬럼을 long으로 반환하므로 int 캐스팅 필요
        // NULL은 0으로 처리
        private static int SafeGetInt(SqliteDataReader r, string col)
        {
            // A long outside int range is truncated, not clamped: 4294967297 becomes 1. Any other
            // type, such as a REAL or text value, gives 0.
            var v = r[col];
            if (v is long l) return (int)l;
            if (v is int  i) return i;
            return 0;
        }

        private static long SafeGetInt64(SqliteDataReader r, string col)
        {
            // Only a long is accepted, so a REAL stored in size or mtime, such as 1.5, reads as 0
            // rather than 1.
            var v = r[col];
            if (v is long l) return l;
            return 0L;
        }
    }
}
