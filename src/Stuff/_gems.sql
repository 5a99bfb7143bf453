-- EmptyGems/_gems.db: the empty game-models database that the editor's export to the game (ServerToMobile)
-- fills. The export copies the folder EmptyGems into StreamingAssets, saves the chosen models into the sandbox
-- copy and copies that back to StreamingAssets as gems.db. A table per model type, a column per model field.
-- Rebuild the file after a change with
--   rm -f EmptyGems/_gems.db && sqlite3 EmptyGems/_gems.db < _gems.sql

CREATE TABLE modifications (
    id INTEGER PRIMARY KEY, name TEXT, model_name TEXT, field_name TEXT,
    model_id TEXT, field_value INTEGER, field_delta INTEGER
);

CREATE TABLE products (
    id INTEGER PRIMARY KEY, name TEXT, title TEXT, description TEXT, image TEXT
);

CREATE TABLE product_prices (
    id INTEGER PRIMARY KEY, name TEXT, product_id INTEGER, currency TEXT, price TEXT
);

CREATE TABLE product_modifications (
    id INTEGER PRIMARY KEY, name TEXT, modification_id INTEGER, product_id INTEGER
);

CREATE TABLE product_ingame_prices (
    id INTEGER PRIMARY KEY, name TEXT, modification_id INTEGER, product_id INTEGER
);

CREATE TABLE seasons (
    id INTEGER PRIMARY KEY, name TEXT, is_main INTEGER, is_active INTEGER, episode_id INTEGER
);

CREATE TABLE episodes (
    id INTEGER PRIMARY KEY, name TEXT, season_id INTEGER, prev_episode_id INTEGER, product_id INTEGER, stars INTEGER
);

CREATE TABLE levels (
    id INTEGER PRIMARY KEY, name TEXT, title TEXT, is_bonus INTEGER, is_boss INTEGER, stars INTEGER,
    cooldown INTEGER, episode_id INTEGER, prev_level_id INTEGER, lobby_data TEXT
);

CREATE TABLE start_level_modifications (
    id INTEGER PRIMARY KEY, name TEXT, level_id INTEGER, modification_id INTEGER
);

CREATE TABLE win_level_modifications (
    id INTEGER PRIMARY KEY, name TEXT, level_id INTEGER, modification_id INTEGER
);

CREATE TABLE resources (
    id INTEGER PRIMARY KEY, name TEXT, max INTEGER, increment_seconds INTEGER, increment INTEGER, incremental_max INTEGER
);

CREATE TABLE level_adaptations (
    id INTEGER PRIMARY KEY, name TEXT, level_id INTEGER, condition TEXT, condition_args INTEGER
);

CREATE TABLE DatabaseInfo (
    lastMigration INTEGER
);
