-- origin.db: the story's master data (SqliteDatabase makes persistentDataPath/origin.db from this script)

-- イベント: eventType ごとの eventCommand は EventManager の Add*Event が読む形
--   0  会話     "名前:textType:panelType:fontType:speed:notRemove"、mainText は行を "//" でつなぐ
--   1  章進行   "次の gameSection" (実行中のイベント id を CurrentEvent から消す)
--   15 音楽     "0:BGM番号" で再生
CREATE TABLE EventFlow (
    eventId INTEGER,
    mapId INTEGER,
    orderId INTEGER,
    eventType INTEGER,
    eventCommand TEXT,
    mainText TEXT,
    eventCommandCH TEXT,
    mainTextCH TEXT,
    gameSection INTEGER
);

-- objType: 0 名前付きキャラ, 1 モブ, 2 ブロッカー, 3 当たり判定なし, 4 エレベーター (コピーしない)
-- rotate: 向き (0 上, 1 左, 2 右, 3 下)、+4 で吹き出し (イベント持ち)
CREATE TABLE MapObjFlow (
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
    delPoint INTEGER,
    gameSection INTEGER
);

-- 入口タイル (101〜999) からの行き先
CREATE TABLE MapMoveEvent (
    entranceId INTEGER,
    mapId INTEGER,
    posX INTEGER,
    posY INTEGER,
    rotate INTEGER
);

-- 109 の始まり: 音楽、独白、章進行 (-109 を消して繰り返さない)
INSERT INTO EventFlow VALUES (-109, 109, 1, 15, '0:1', '', '0:1', '', 0);
INSERT INTO EventFlow VALUES (-109, 109, 2, 0, 'ぼく:1:3:0:0.03:0', '……ここは、どこだろう。//白いカーテンと、消毒液のにおい。//ぼくは、何も思い出せない。', '我:1:3:0:0.03:0', '……这里是哪里？//白色的窗帘，消毒水的味道。//我什么也想不起来。', 0);
INSERT INTO EventFlow VALUES (-109, 109, 3, 1, '1', '', '1', '', 0);
-- 109 の少女
INSERT INTO EventFlow VALUES (1001, 109, 1, 0, '少女:0:1:0:0.03:0', 'やっと目が覚めたんだね。//出口なら、あの壁の向こうだよ。', '少女:0:1:0:0.03:0', '你终于醒了。//出口就在那面墙的另一边。', 0);
-- 101 の始まり: 独白、章進行 (-101 を消して繰り返さない)
INSERT INTO EventFlow VALUES (-101, 101, 1, 0, 'ぼく:1:3:0:0.03:0', '広いホールだ。//奥にエレベーターが見える。', '我:1:3:0:0.03:0', '好宽敞的大厅。//里面能看到电梯。', 0);
INSERT INTO EventFlow VALUES (-101, 101, 2, 1, '1', '', '1', '', 0);
-- 101 を歩く男子生徒
INSERT INTO EventFlow VALUES (1002, 101, 1, 0, '男子生徒:0:1:0:0.03:0', '今日は人が少ないな。//エレベーターで上の階にも行けるよ。', '男生:0:1:0:0.03:0', '今天人真少啊。//坐电梯也能去楼上。', 0);

INSERT INTO MapObjFlow VALUES (1001, 109, 3, 3, 0, 1, 7, 0, 0, 0, 99, 0);
INSERT INTO MapObjFlow VALUES (1002, 101, 5, 8, 0, 2, 7, 1, 5, 4, 99, 0);
INSERT INTO MapObjFlow VALUES (1003, 101, 4, 0, 4, 3, 3, 0, 0, 0, 99, 0);

-- 109 と 101 の間
INSERT INTO MapMoveEvent VALUES (101, 101, 1, 5, 2);
INSERT INTO MapMoveEvent VALUES (102, 109, 9, 5, 1);
-- エレベーター (UtilManager.PushSelectFloorPanel): 900 側 138 124 132 128 130、901 側 139 125 133 129 131
INSERT INTO MapMoveEvent VALUES (138, 101, 4, 1, 3);
INSERT INTO MapMoveEvent VALUES (124, 109, 8, 8, 0);
INSERT INTO MapMoveEvent VALUES (132, 101, 4, 1, 3);
INSERT INTO MapMoveEvent VALUES (128, 101, 4, 1, 3);
INSERT INTO MapMoveEvent VALUES (130, 101, 4, 1, 3);
INSERT INTO MapMoveEvent VALUES (139, 101, 7, 1, 3);
INSERT INTO MapMoveEvent VALUES (125, 109, 9, 8, 0);
INSERT INTO MapMoveEvent VALUES (133, 101, 7, 1, 3);
INSERT INTO MapMoveEvent VALUES (129, 101, 7, 1, 3);
INSERT INTO MapMoveEvent VALUES (131, 101, 7, 1, 3);
