-- EmptyGems/_adaptivity_levels.db: the empty level-boards database that the editor's export to the game
-- (ServerToMobile) fills, a row per exported level variant keyed by its name, its board as InGameModel JSON;
-- the export copies it back to StreamingAssets as adaptivity_levels.db. Rebuild the file after a change with
--   rm -f EmptyGems/_adaptivity_levels.db && sqlite3 EmptyGems/_adaptivity_levels.db < _adaptivity_levels.sql

CREATE TABLE inGameModels (
    id INTEGER PRIMARY KEY,
    name TEXT UNIQUE,
    data TEXT
);
