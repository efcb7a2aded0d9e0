/*
 * Declares an immutable positional record struct with twenty fields; instances compare equal when
 * all fields are equal.
 */
namespace ezFinder.Models;

/// <summary>
/// Properties are init-only, so build altered copies with a with-expression.
/// </summary>
public readonly record struct MftRecord(
    long Id,
    string VolumeGuid,
    ulong Reference,
    ulong ParentRef,
    string FileName,
    string FileNameLc,
    int FileNameLen,
    string Initials,
    string InitialsLc,
    string Ext,
    string ExtLc,
    bool IsDir,
    bool IsDeleted,
    int IsHidden,
    int Reason,
    long Size,
    long MTime,
    string DriveLetter,
    long PathCacheId,
    string FullPath
);
