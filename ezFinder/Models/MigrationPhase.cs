namespace ezFinder.Models;

/// <summary>
/// Values roughly match the progress percent at each stage, while MIG_END is 90 but shows 100%;
/// keep that in mind before renumbering.
/// </summary>
public enum MigrationPhase
{
    /// <summary>Phase start. IndexProgress=0/0%.</summary>
    MIG_START    = 0,

    /// <summary>Copying MFT rows into the workfile. IndexProgress: 10% → 30%.</summary>
    COPY_DATA    = 10,

    /// <summary>Backfilling attributes (ADS / hard-link) into the workfile. IndexProgress=30% (single step).</summary>
    BACKFILL     = 30,

    /// <summary>Backing up the old ftdb and swapping in the workfile (file replace only). No engine ops. IndexProgress=50% only at the end.</summary>
    TABLE_SWAP   = 50,

    /// <summary>Reopening freshly replaced ftdb with rebuilt index (attached). IndexProgress=70%.</summary>
    REBUILD_INDEX = 70,

    /// <summary>Phase end. IndexProgress=100%.</summary>
    MIG_END      = 90,

    /// <summary>Migration failed. IndexProgress = 100% (UI final state).</summary>
    MIG_FAIL     = 100
}
