-- game.db: the player's data (SqliteDatabase makes persistentDataPath/game.db from this script)

-- 列の順は DBManager の INSERT ... VALUES (null, ...) の順
CREATE TABLE CurrentMapObj (
    id INTEGER PRIMARY KEY,
    objId INTEGER,
    mapId INTEGER,
    posX INTEGER,
    posY INTEGER,
    objType INTEGER,
    objNameId INTEGER,
    rotate INTEGER,
    aiType INTEGER,
    moveX INTEGER,
    moveY INTEGER,
    delSection INTEGER
);

CREATE TABLE CurrentEvent (
    id INTEGER PRIMARY KEY,
    eventId INTEGER,
    mapId INTEGER,
    orderId INTEGER,
    eventType INTEGER,
    eventCommand TEXT,
    mainText TEXT
);

-- fileName: Resources.Load("Prefabs/<fileName>") (objType 3 は "Pregabs_bed/<fileName>")
CREATE TABLE ObjName (
    objNameId INTEGER,
    fileName TEXT,
    chrName TEXT
);

CREATE TABLE SaveSlot (
    id INTEGER,
    useData INTEGER,
    titleText TEXT,
    dateText TEXT,
    lastGameSection INTEGER,
    lastGameChapter INTEGER,
    lastPlayerX INTEGER,
    lastPlayerY INTEGER,
    lastMapId INTEGER,
    lastRotate INTEGER,
    lastShape INTEGER,
    lastMusic INTEGER,
    isInterlude INTEGER,
    lastElevatorState INTEGER
);

-- id: ConstUtil.DB.GAME_STATE (0 GAME_CLEAR, 1 COIN, 2 REVIEW)、3 は予備
CREATE TABLE GameState (
    id INTEGER,
    value1 INTEGER
);

INSERT INTO ObjName VALUES (1, 'chr_girl', '少女');
INSERT INTO ObjName VALUES (2, 'chr_boy', '男子生徒');
INSERT INTO ObjName VALUES (3, 'obj_elevator', 'エレベーター');

INSERT INTO SaveSlot VALUES (0, 0, '', '', 0, 0, 5, 5, 109, 0, 0, -1, 0, 0);
INSERT INTO SaveSlot VALUES (1, 0, '', '', 0, 0, 5, 5, 109, 0, 0, -1, 0, 0);
INSERT INTO SaveSlot VALUES (2, 0, '', '', 0, 0, 5, 5, 109, 0, 0, -1, 0, 0);
INSERT INTO SaveSlot VALUES (3, 0, '', '', 0, 0, 5, 5, 109, 0, 0, -1, 0, 0);
INSERT INTO SaveSlot VALUES (4, 0, '', '', 0, 0, 5, 5, 109, 0, 0, -1, 0, 0);
INSERT INTO SaveSlot VALUES (5, 0, '', '', 0, 0, 5, 5, 109, 0, 0, -1, 0, 0);
INSERT INTO SaveSlot VALUES (6, 0, '', '', 0, 0, 5, 5, 109, 0, 0, -1, 0, 0);
INSERT INTO SaveSlot VALUES (7, 0, '', '', 0, 0, 5, 5, 109, 0, 0, -1, 0, 0);

INSERT INTO GameState VALUES (0, 0);
INSERT INTO GameState VALUES (1, 0);
INSERT INTO GameState VALUES (2, 0);
INSERT INTO GameState VALUES (3, 0);
