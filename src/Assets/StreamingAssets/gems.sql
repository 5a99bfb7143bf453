-- The game models as SQLite tables, gems.db, read by the level editor in local mode (game "Local",
-- server "local"; GEModulesFactory.CreateModelSQLiteProvider): a table per model type, a column per
-- model field. The rows are the shipped game models of gems.txt, read from it by the sqlite3 shell
-- (readfile, json_each), so the two hold the same data. Rebuild the shipped file after a change to
-- either, in this folder, with
--   rm -f gems.db && sqlite3 gems.db < gems.sql

CREATE TABLE modifications (
    id INTEGER PRIMARY KEY, name TEXT, model_name TEXT, field_name TEXT,
    model_id TEXT, field_value INTEGER, field_delta INTEGER
);
CREATE TABLE products (id INTEGER PRIMARY KEY, name TEXT, title TEXT, description TEXT, image TEXT);
CREATE TABLE product_prices (id INTEGER PRIMARY KEY, name TEXT, product_id INTEGER, currency TEXT, price TEXT);
CREATE TABLE product_modifications (id INTEGER PRIMARY KEY, name TEXT, product_id INTEGER, modification_id INTEGER);
CREATE TABLE product_ingame_prices (id INTEGER PRIMARY KEY, name TEXT, product_id INTEGER, modification_id INTEGER);
CREATE TABLE seasons (id INTEGER PRIMARY KEY, name TEXT, is_main INTEGER, is_active INTEGER, episode_id INTEGER);
CREATE TABLE episodes (
    id INTEGER PRIMARY KEY, name TEXT, season_id INTEGER, prev_episode_id INTEGER, product_id INTEGER, stars INTEGER
);
CREATE TABLE levels (
    id INTEGER PRIMARY KEY, name TEXT, title TEXT, is_bonus INTEGER, is_boss INTEGER, stars INTEGER,
    cooldown INTEGER, episode_id INTEGER, prev_level_id INTEGER, lobby_data TEXT
);
CREATE TABLE start_level_modifications (id INTEGER PRIMARY KEY, name TEXT, level_id INTEGER, modification_id INTEGER);
CREATE TABLE win_level_modifications (id INTEGER PRIMARY KEY, name TEXT, level_id INTEGER, modification_id INTEGER);
CREATE TABLE resources (
    id INTEGER PRIMARY KEY, name TEXT, max INTEGER, increment_seconds INTEGER, increment INTEGER, incremental_max INTEGER
);
CREATE TABLE level_adaptations (
    id INTEGER PRIMARY KEY, name TEXT, level_id INTEGER, condition TEXT, condition_args INTEGER
);

CREATE TEMP TABLE gems AS SELECT readfile('gems.txt') AS json;

INSERT INTO modifications SELECT value ->> 'id', value ->> 'name', value ->> 'model_name', value ->> 'field_name',
    value ->> 'model_id', value ->> 'field_value', value ->> 'field_delta' FROM gems, json_each(gems.json, '$.modifications');
INSERT INTO products SELECT value ->> 'id', value ->> 'name', value ->> 'title', value ->> 'description', value ->> 'image'
    FROM gems, json_each(gems.json, '$.products');
INSERT INTO product_prices SELECT value ->> 'id', value ->> 'name', value ->> 'product_id', value ->> 'currency', value ->> 'price'
    FROM gems, json_each(gems.json, '$.productPrices');
INSERT INTO product_modifications SELECT value ->> 'id', value ->> 'name', value ->> 'product_id', value ->> 'modification_id'
    FROM gems, json_each(gems.json, '$.productModifications');
INSERT INTO product_ingame_prices SELECT value ->> 'id', value ->> 'name', value ->> 'product_id', value ->> 'modification_id'
    FROM gems, json_each(gems.json, '$.ingamePriceModifications');
INSERT INTO seasons SELECT value ->> 'id', value ->> 'name', value ->> 'is_main', value ->> 'is_active', value ->> 'episode_id'
    FROM gems, json_each(gems.json, '$.seasons');
INSERT INTO episodes SELECT value ->> 'id', value ->> 'name', value ->> 'season_id', value ->> 'prev_episode_id',
    value ->> 'product_id', value ->> 'stars' FROM gems, json_each(gems.json, '$.episodes');
INSERT INTO levels SELECT value ->> 'id', value ->> 'name', value ->> 'title', value ->> 'is_bonus', value ->> 'is_boss',
    value ->> 'stars', value ->> 'cooldown', value ->> 'episode_id', value ->> 'prev_level_id', value ->> 'lobby_data'
    FROM gems, json_each(gems.json, '$.levels');
INSERT INTO start_level_modifications SELECT value ->> 'id', value ->> 'name', value ->> 'level_id', value ->> 'modification_id'
    FROM gems, json_each(gems.json, '$.startLevelModifications');
INSERT INTO win_level_modifications SELECT value ->> 'id', value ->> 'name', value ->> 'level_id', value ->> 'modification_id'
    FROM gems, json_each(gems.json, '$.winLevelModifications');
INSERT INTO resources SELECT value ->> 'id', value ->> 'name', value ->> 'max', value ->> 'increment_seconds',
    value ->> 'increment', value ->> 'incremental_max' FROM gems, json_each(gems.json, '$.resources');
INSERT INTO level_adaptations SELECT value ->> 'id', value ->> 'name', value ->> 'level_id', value ->> 'condition',
    value ->> 'condition_args' FROM gems, json_each(gems.json, '$.levelAdaptations');
