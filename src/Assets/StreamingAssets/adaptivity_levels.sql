-- Boards of the level variants, read by CommonGEManager through the inGameModels table of
-- adaptivity_levels.db: a row's name is the name of its levelAdaptations selector in gems.txt,
-- its data the InGameModel JSON. The game ships the built file; rebuild it after a change with
--   rm -f adaptivity_levels.db && sqlite3 adaptivity_levels.db < adaptivity_levels.sql
-- Each board: 5x5 simple cells, generator cells on the top row (row 4), three colour blocks
-- generated with equal chance, 20 moves. The first board carries the tutorial hint of level 1; the
-- boards of the other levels (3 to 16 of the main season, the bonus level fish1 and the chest
-- season's fifteen of its first episode and first of its second, by their level ids) are the first
-- one without its hint.

CREATE TABLE inGameModels (
    id INTEGER PRIMARY KEY,
    name TEXT UNIQUE,
    data TEXT
);

INSERT INTO inGameModels (id, name, data) VALUES (1, 'level_1_fg1', '{
  "id": 0,
  "name": "level_1_fg1",
  "apiVersion": "2.0",
  "gridWidth": 5,
  "gridHeight": 5,
  "difficultLevel": 0,
  "cellPositions": [
    {"id": 0, "cellStack": [1], "blockStack": [1], "column": 0, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 1, "cellStack": [1], "blockStack": [1], "column": 1, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 2, "cellStack": [1], "blockStack": [2], "column": 2, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 3, "cellStack": [1], "blockStack": [2], "column": 3, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 4, "cellStack": [1], "blockStack": [3], "column": 4, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 5, "cellStack": [1], "blockStack": [1], "column": 0, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 6, "cellStack": [1], "blockStack": [1], "column": 1, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 7, "cellStack": [1], "blockStack": [2], "column": 2, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 8, "cellStack": [1], "blockStack": [2], "column": 3, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 9, "cellStack": [1], "blockStack": [3], "column": 4, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 10, "cellStack": [1], "blockStack": [2], "column": 0, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 11, "cellStack": [1], "blockStack": [2], "column": 1, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 12, "cellStack": [1], "blockStack": [3], "column": 2, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 13, "cellStack": [1], "blockStack": [3], "column": 3, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 14, "cellStack": [1], "blockStack": [1], "column": 4, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 15, "cellStack": [1], "blockStack": [2], "column": 0, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 16, "cellStack": [1], "blockStack": [2], "column": 1, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 17, "cellStack": [1], "blockStack": [3], "column": 2, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 18, "cellStack": [1], "blockStack": [3], "column": 3, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 19, "cellStack": [1], "blockStack": [1], "column": 4, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 20, "cellStack": [1, 2], "blockStack": [3], "column": 0, "row": 4, "sectorIDs": [], "gravityDir": 0},
    {"id": 21, "cellStack": [1, 2], "blockStack": [3], "column": 1, "row": 4, "sectorIDs": [], "gravityDir": 0},
    {"id": 22, "cellStack": [1, 2], "blockStack": [1], "column": 2, "row": 4, "sectorIDs": [], "gravityDir": 0},
    {"id": 23, "cellStack": [1, 2], "blockStack": [1], "column": 3, "row": 4, "sectorIDs": [], "gravityDir": 0},
    {"id": 24, "cellStack": [1, 2], "blockStack": [2], "column": 4, "row": 4, "sectorIDs": [], "gravityDir": 0}
  ],
  "cellBank": [
    {"id": 1, "type": "simpleCell", "view": "simpleCell", "lifeCount": 0, "lockBit": 0},
    {"id": 2, "type": "block generator cell", "view": "blockGeneratorCell", "lifeCount": 0, "lockBit": 0, "generationRules": [1, 2, 3], "sectorList": []}
  ],
  "blockBank": [
    {"id": 1, "type": "colorBlock", "view": "redBlock", "lifeCount": 1, "linkBit": 1, "dynamic": true, "damageBypass": false, "minBlockInBlockChain": 3},
    {"id": 2, "type": "colorBlock", "view": "blueBlock", "lifeCount": 1, "linkBit": 2, "dynamic": true, "damageBypass": false, "minBlockInBlockChain": 3},
    {"id": 3, "type": "colorBlock", "view": "greenBlock", "lifeCount": 1, "linkBit": 4, "dynamic": true, "damageBypass": false, "minBlockInBlockChain": 3}
  ],
  "blockGenerationRulesBank": [
    {"id": 1, "layerId": 1, "chance": 0.3333, "maxOnGrid": -1, "minOnGrid": -1, "blocks": [1], "blockCompatibilityMask": 1},
    {"id": 2, "layerId": 1, "chance": 0.3333, "maxOnGrid": -1, "minOnGrid": -1, "blocks": [2], "blockCompatibilityMask": 1},
    {"id": 3, "layerId": 1, "chance": 0.3333, "maxOnGrid": -1, "minOnGrid": -1, "blocks": [3], "blockCompatibilityMask": 1}
  ],
  "inGameResources": [
    {"id": 1, "type": "inGameResourceStepType", "stepCount": 20}
  ],
  "winConditions": [
    {"id": 1, "type": "winConditionScoresOnStars", "required": true, "udModifications": [], "targetScore": 300},
    {"id": 2, "type": "winConditionScoresOnStars", "required": false, "udModifications": [], "targetScore": 600},
    {"id": 3, "type": "winConditionScoresOnStars", "required": false, "udModifications": [], "targetScore": 900}
  ],
  "hints": [
    {"moves": 0, "message": "gs_hint1_1", "unlockedCells": [[1, 1], [2, 1]], "visibleCells": [[1, 1], [2, 1], [1, 2], [1, 3]], "unlockedBoosters": [], "showNextButton": false}
  ]
}');

INSERT INTO inGameModels (id, name, data) VALUES (2, 'level_2_fg1', '{
  "id": 0,
  "name": "level_2_fg1",
  "apiVersion": "2.0",
  "gridWidth": 5,
  "gridHeight": 5,
  "difficultLevel": 0,
  "cellPositions": [
    {"id": 0, "cellStack": [1], "blockStack": [1], "column": 0, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 1, "cellStack": [1], "blockStack": [1], "column": 1, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 2, "cellStack": [1], "blockStack": [2], "column": 2, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 3, "cellStack": [1], "blockStack": [2], "column": 3, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 4, "cellStack": [1], "blockStack": [3], "column": 4, "row": 0, "sectorIDs": [], "gravityDir": 0},
    {"id": 5, "cellStack": [1], "blockStack": [1], "column": 0, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 6, "cellStack": [1], "blockStack": [1], "column": 1, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 7, "cellStack": [1], "blockStack": [2], "column": 2, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 8, "cellStack": [1], "blockStack": [2], "column": 3, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 9, "cellStack": [1], "blockStack": [3], "column": 4, "row": 1, "sectorIDs": [], "gravityDir": 0},
    {"id": 10, "cellStack": [1], "blockStack": [2], "column": 0, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 11, "cellStack": [1], "blockStack": [2], "column": 1, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 12, "cellStack": [1], "blockStack": [3], "column": 2, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 13, "cellStack": [1], "blockStack": [3], "column": 3, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 14, "cellStack": [1], "blockStack": [1], "column": 4, "row": 2, "sectorIDs": [], "gravityDir": 0},
    {"id": 15, "cellStack": [1], "blockStack": [2], "column": 0, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 16, "cellStack": [1], "blockStack": [2], "column": 1, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 17, "cellStack": [1], "blockStack": [3], "column": 2, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 18, "cellStack": [1], "blockStack": [3], "column": 3, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 19, "cellStack": [1], "blockStack": [1], "column": 4, "row": 3, "sectorIDs": [], "gravityDir": 0},
    {"id": 20, "cellStack": [1, 2], "blockStack": [3], "column": 0, "row": 4, "sectorIDs": [], "gravityDir": 0},
    {"id": 21, "cellStack": [1, 2], "blockStack": [3], "column": 1, "row": 4, "sectorIDs": [], "gravityDir": 0},
    {"id": 22, "cellStack": [1, 2], "blockStack": [1], "column": 2, "row": 4, "sectorIDs": [], "gravityDir": 0},
    {"id": 23, "cellStack": [1, 2], "blockStack": [1], "column": 3, "row": 4, "sectorIDs": [], "gravityDir": 0},
    {"id": 24, "cellStack": [1, 2], "blockStack": [2], "column": 4, "row": 4, "sectorIDs": [], "gravityDir": 0}
  ],
  "cellBank": [
    {"id": 1, "type": "simpleCell", "view": "simpleCell", "lifeCount": 0, "lockBit": 0},
    {"id": 2, "type": "block generator cell", "view": "blockGeneratorCell", "lifeCount": 0, "lockBit": 0, "generationRules": [1, 2, 3], "sectorList": []}
  ],
  "blockBank": [
    {"id": 1, "type": "colorBlock", "view": "redBlock", "lifeCount": 1, "linkBit": 1, "dynamic": true, "damageBypass": false, "minBlockInBlockChain": 3},
    {"id": 2, "type": "colorBlock", "view": "blueBlock", "lifeCount": 1, "linkBit": 2, "dynamic": true, "damageBypass": false, "minBlockInBlockChain": 3},
    {"id": 3, "type": "colorBlock", "view": "greenBlock", "lifeCount": 1, "linkBit": 4, "dynamic": true, "damageBypass": false, "minBlockInBlockChain": 3}
  ],
  "blockGenerationRulesBank": [
    {"id": 1, "layerId": 1, "chance": 0.3333, "maxOnGrid": -1, "minOnGrid": -1, "blocks": [1], "blockCompatibilityMask": 1},
    {"id": 2, "layerId": 1, "chance": 0.3333, "maxOnGrid": -1, "minOnGrid": -1, "blocks": [2], "blockCompatibilityMask": 1},
    {"id": 3, "layerId": 1, "chance": 0.3333, "maxOnGrid": -1, "minOnGrid": -1, "blocks": [3], "blockCompatibilityMask": 1}
  ],
  "inGameResources": [
    {"id": 1, "type": "inGameResourceStepType", "stepCount": 20}
  ],
  "winConditions": [
    {"id": 1, "type": "get some block", "required": true, "udModifications": [], "targetBlock": 1, "targetBlocks": [1], "targetBlockCount": 10}
  ]
}');


INSERT INTO inGameModels (id, name, data)
    WITH RECURSIVE level(id) AS (SELECT 3 UNION ALL SELECT id + 1 FROM level WHERE id < 33)
    SELECT level.id, 'level_' || level.id || '_fg1',
        json_remove(json_set(first.data, '$.name', 'level_' || level.id || '_fg1'), '$.hints')
    FROM level, inGameModels AS first WHERE first.name = 'level_1_fg1';
