-- The search index. The indexing service creates it in WAL mode and writes it; DbSearchEngine opens
-- it read-only. user_version is the schema's version: a file with an older one is migrated.
PRAGMA journal_mode = WAL;

-- full_path: the record's own path from the volume root, e.g. \Users\a\doc.txt.
CREATE TABLE PathCache (id INTEGER PRIMARY KEY, full_path TEXT NOT NULL);

-- initials(_lc): each Hangul syllable replaced by its initial consonant (U+3131-U+314E), other
-- characters kept. ext(_lc) with the dot. is_hidden: the file's hidden (2) and system (4)
-- attribute bits. mtime: FILETIME (UTC). drive_letter: the root, e.g. C:\.
-- path_hash: PathHash.Of(the record's folder path).
CREATE TABLE MftRecords (
  id INTEGER PRIMARY KEY, volume_guid TEXT, reference INTEGER NOT NULL, parent_ref INTEGER NOT NULL,
  file_name TEXT, file_name_lc TEXT, file_name_len INTEGER, initials TEXT, initials_lc TEXT,
  ext TEXT, ext_lc TEXT, is_dir INTEGER, is_deleted INTEGER, is_hidden INTEGER, reason INTEGER,
  size INTEGER, mtime INTEGER, drive_letter TEXT, path_cache_id INTEGER REFERENCES PathCache(id),
  path_hash INTEGER);
CREATE INDEX IX_MftRecords_file_name_lc ON MftRecords(file_name_lc);
CREATE INDEX IX_MftRecords_initials_lc ON MftRecords(initials_lc);
CREATE INDEX IX_MftRecords_ext_lc ON MftRecords(ext_lc);
CREATE INDEX IX_MftRecords_path_hash ON MftRecords(path_hash);
CREATE INDEX IX_MftRecords_mtime ON MftRecords(mtime);

-- Default unicode61 tokenizer over the lower-case names; rowid = MftRecords.id. Its content is
-- read from MftRecords, so the writer runs INSERT INTO FtsRecords(FtsRecords) VALUES('rebuild').
CREATE VIRTUAL TABLE FtsRecords USING fts5(file_name_lc, content='MftRecords', content_rowid='id');

PRAGMA user_version = 1;
