namespace ezFinder.DataBase;

/// <summary>Search tokenization strategy.</summary>
public enum SearchMode
{
    /// <summary>Detect automatically: if tokens have separators/digits → Mixed; else Initials.</summary>
    Auto,
    /// <summary>Whole-token lexicographic range (v3 fast path).</summary>
    Initials,
    /// <summary>Extension lookup (prefix range; exact when query starts with '.').</summary>
    Extension,
    /// <summary>Extract "(hash)" from "name(hash).ext" then exact match.</summary>
    PathHash,
    /// <summary>Fuzzy over filename_norm; optional narrowing by ext.</summary>
    FileName,
    /// <summary>Keep separators and allow digits end-to-end; winner is filename_norm.</summary>
    Mixed
}
