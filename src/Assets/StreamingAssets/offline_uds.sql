-- User data of the player, offline_uds.db. Copied to the sandbox on the first start and never
-- recopied after that, so the player's changes stay. Rebuild the shipped file after a change with
--   rm -f offline_uds.db && sqlite3 offline_uds.db < offline_uds.sql
-- A table per user data type; a row is keyed by the model's name, and each field X has its
-- column d_X beside it.

CREATE TABLE resources (
    modelName TEXT PRIMARY KEY,
    count INTEGER NOT NULL DEFAULT 0, d_count INTEGER NOT NULL DEFAULT 0,
    max INTEGER NOT NULL DEFAULT 0, d_max INTEGER NOT NULL DEFAULT 0,
    infinite_until INTEGER NOT NULL DEFAULT 0, d_infinite_until INTEGER NOT NULL DEFAULT 0,
    modified_at INTEGER NOT NULL DEFAULT 0, d_modified_at INTEGER NOT NULL DEFAULT 0,
    increment_seconds INTEGER NOT NULL DEFAULT 0, d_increment_seconds INTEGER NOT NULL DEFAULT 0,
    increment INTEGER NOT NULL DEFAULT 0, d_increment INTEGER NOT NULL DEFAULT 0,
    incremental_max INTEGER NOT NULL DEFAULT 0, d_incremental_max INTEGER NOT NULL DEFAULT 0,
    last_restore_start_time INTEGER NOT NULL DEFAULT 0, d_last_restore_start_time INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE lvls (
    modelName TEXT PRIMARY KEY,
    score INTEGER NOT NULL DEFAULT 0, d_score INTEGER NOT NULL DEFAULT 0,
    stars INTEGER NOT NULL DEFAULT 0, d_stars INTEGER NOT NULL DEFAULT 0,
    state INTEGER NOT NULL DEFAULT 0, d_state INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE episodes (
    modelName TEXT PRIMARY KEY,
    opened INTEGER NOT NULL DEFAULT 0, d_opened INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE quests (
    modelName TEXT PRIMARY KEY,
    startTime INTEGER NOT NULL DEFAULT 0, d_startTime INTEGER NOT NULL DEFAULT 0,
    state INTEGER NOT NULL DEFAULT 0, d_state INTEGER NOT NULL DEFAULT 0,
    seen INTEGER NOT NULL DEFAULT 0, d_seen INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE isoObjects (
    modelName TEXT PRIMARY KEY,
    data TEXT NOT NULL DEFAULT '', d_data INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE conversations (
    modelName TEXT PRIMARY KEY,
    state INTEGER NOT NULL DEFAULT 0, d_state INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE offers (
    modelName TEXT PRIMARY KEY,
    offered INTEGER NOT NULL DEFAULT 0, d_offered INTEGER NOT NULL DEFAULT 0,
    bought INTEGER NOT NULL DEFAULT 0, d_bought INTEGER NOT NULL DEFAULT 0,
    start_time INTEGER NOT NULL DEFAULT 0, d_start_time INTEGER NOT NULL DEFAULT 0,
    expiration_time INTEGER NOT NULL DEFAULT 0, d_expiration_time INTEGER NOT NULL DEFAULT 0,
    finished_time INTEGER NOT NULL DEFAULT 0, d_finished_time INTEGER NOT NULL DEFAULT 0,
    next_start_time INTEGER NOT NULL DEFAULT 0, d_next_start_time INTEGER NOT NULL DEFAULT 0
);

-- Deep links: the models themselves (written by the model manager) and their user data.
CREATE TABLE DeepLinks (
    id INTEGER,
    name TEXT PRIMARY KEY,
    link TEXT
);

CREATE TABLE DeepLinksUD (
    modelName TEXT PRIMARY KEY,
    used INTEGER NOT NULL DEFAULT 0, d_used INTEGER NOT NULL DEFAULT 0
);

-- Persistent prefs: the models are read back from this table too, their names from the "name"
-- column, which mirrors modelName.
CREATE TABLE PersistentPrefsUD (
    modelName TEXT PRIMARY KEY,
    data TEXT, d_data INTEGER NOT NULL DEFAULT 0,
    name TEXT GENERATED ALWAYS AS (modelName) VIRTUAL
);

-- A new player starts with full lives and some gold.
INSERT INTO resources (modelName, count, max, increment_seconds, increment, incremental_max)
    VALUES ('life', 5, 6, 1800, 1, 5);
INSERT INTO resources (modelName, count, max)
    VALUES ('gold', 100, 1000000);
