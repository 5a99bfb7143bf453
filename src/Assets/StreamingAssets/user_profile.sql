-- User profile, user_profile.db. Copied to the sandbox on the first start and never recopied;
-- the first start finds no row and saves a new profile as row 1. Rebuild the shipped file with
--   rm -f user_profile.db && sqlite3 user_profile.db < user_profile.sql

CREATE TABLE user_profile (
    id INTEGER PRIMARY KEY,
    userid TEXT,
    data TEXT
);

CREATE TABLE DatabaseInfo (
    lastMigration INTEGER
);
