-- Analytics events not yet sent to the event server, events.sqlite (EventStorage: the tracker
-- stores each event here and EventSender deletes the rows the server took). Copied to the sandbox
-- on the first start. Rebuild the shipped file after a change with
--   rm -f events.sqlite && sqlite3 events.sqlite < events.sql

CREATE TABLE event_data (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    name TEXT,
    datetime TEXT,
    args TEXT
);
