-- User data changes not yet sent to the game server, unsynced.sqlite (UserDataSync). Copied to
-- the sandbox on the first start. Rebuild the shipped file after a change with
--   rm -f unsynced.sqlite && sqlite3 unsynced.sqlite < unsynced.sql

CREATE TABLE modifications (
    id INTEGER PRIMARY KEY,
    model_name TEXT,
    model_type TEXT,
    field_name TEXT,
    field_value TEXT,
    field_delta TEXT,
    apply_time INTEGER,
    is_string INTEGER
);
