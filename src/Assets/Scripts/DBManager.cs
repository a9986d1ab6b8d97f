/*
 * Moves game data between two SQLite databases: the origin database (ORIGIN_DB_NAME), which this
 * class only reads, and the working database (DB_NAME), which it reads and writes. On a section
 * change, ChangeCurrentMapObjTable and ChangeCurrentEventTable replace rows in CurrentMapObj and
 * CurrentEvent with the rows for DataManager.LoadData.LastGameSection. UpdateDBEvent then turns
 * CurrentEvent rows into EventManager nodes for the tiles in MapManager.objDic. Saving writes a
 * SaveSlot row and copies both Current tables into per-slot Slot{id} tables. Loading copies those
 * tables back with ReadAndCopySaveData before ReadSaveSlotData refreshes LoadData. Each method
 * opens its own SqliteDatabase and builds its SQL with string formatting.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DBManager : SingletonMonoBehaviour<DBManager> {

    //CurrentMapObjをタイトルやロードやセーブデータを読んで、CurrentEventに代入して使う
    //データベースに存在するEventFlowを使わないのは、すでに処理を行ったマップを再度参照した際、EventManager上でTrueになっておらず、イベントが再度捜査できてしまうため
    public void ChangeCurrentMapObjTable () {
        //updateで使うのでnew
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);
        // Rebuilds CurrentMapObj for the current section in three steps: drop objects whose
        // delSection has passed, delete every objId that the section's MapObjFlow lists, then
        // insert those MapObjFlow rows again.
        SqliteDatabase originSqlDB = new SqliteDatabase(ConstUtil.Game.ORIGIN_DB_NAME);

        //削除マップオブジェクトの取得
        string query = "DELETE FROM CurrentMapObj WHERE delSection <" + DataManager.LoadData.LastGameSection.ToString() + ";";
        // The comparison is strict: with LastGameSection 5, rows with delSection 0 to 4 are
        // removed and a row with delSection 5 stays.
        sqlDB.ExecuteNonQuery(query);

        query = string.Format("SELECT * FROM MapObjFlow WHERE gameSection == {0};",
                                                DataManager.LoadData.LastGameSection);
        // This one result supplies both the objId delete list and the rows inserted below.
        DataTable objEventTable = originSqlDB.ExecuteQuery(query);

        // With no MapObjFlow rows, the method returns here, and the delSection cleanup above stays
        // in effect.
        if (objEventTable.Rows.Count <= 0) { return; }
        
        query = "DELETE FROM CurrentMapObj WHERE ";
        // Each row adds one OR term. For example, objIds 3 and 7 give "DELETE FROM CurrentMapObj
        // WHERE objId == 3 OR objId == 7". The flag keeps the first term from getting a leading
        // OR.
        bool isFirstQuery = true;
        foreach (DataRow objEventRecord in objEventTable.Rows) {
            if (isFirstQuery) {
                isFirstQuery = false;
            }
            else {
                query = query + " OR ";
            }
            
            query = query + "objId == " + ((int) objEventRecord["objId"]).ToString();
        }

        // Because the listed ids are cleared first, running this twice for one section does not
        // add a second copy of the same MapObjFlow rows.
        sqlDB.ExecuteNonQuery (query);

        // All the inserts share one transaction and commit together after the loop.
        sqlDB.transactionStart();
        // Elevator rows were deleted above but are not inserted again, so they leave no
        // CurrentMapObj row.
        foreach (DataRow objEventRecord in objEventTable.Rows) {
            //エレベーターチェック
            if ((int)objEventRecord["objType"] == (int)MapObject.OBJECT_TYPE.ELEVATOR_OBJ) { continue; }

            // Values go in column order after a null first column. The MapObjFlow delPoint value
            // fills the slot that the delete above and ReadAndCopySaveData treat as delSection.
            // Each field is unboxed as int, so a column that is not an integer throws an
            // InvalidCastException.
            query = string.Format(
                                "INSERT INTO CurrentMapObj VALUES (null, {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10});",
                                (int)objEventRecord["objId"],
                                (int)objEventRecord["mapId"],
                                (int)objEventRecord["posX"],
                                (int)objEventRecord["posY"],
                                (int)objEventRecord["objType"],
                                (int)objEventRecord["objNameId"],
                                (int)objEventRecord["rotate"],
                                (int)objEventRecord["aiType"],
                                (int)objEventRecord["moveX"],
                                (int)objEventRecord["moveY"],
                                (int)objEventRecord["delPoint"]);
        
            sqlDB.ExecuteNonQueryEx (query);
        }
        sqlDB.transactionCommit();
    }

    /// <summary>
    /// Rebuilds CurrentEvent for the current section: the ids from the section's EventFlow rows are
    /// deleted and their cached EventManager nodes dropped, then every EventFlow row is inserted
    /// again with text in the active language. A nonzero mustDeleteTileId is also deleted and
    /// uncached, even when the section has no rows; 0 means no forced id.
    /// </summary>
    public void ChangeCurrentEventTable (int mustDeleteTileId = 0) {
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);
        SqliteDatabase originSqlDB = new SqliteDatabase(ConstUtil.Game.ORIGIN_DB_NAME);

        string query = string.Format("SELECT * FROM EventFlow WHERE gameSection == {0};", DataManager.LoadData.LastGameSection);

        DataTable objEventTable = originSqlDB.ExecuteQuery(query);
        
        // The method stops only when there are no section rows and no forced id. A forced id with
        // no rows produces a DELETE with that single term.
        if (objEventTable.Rows.Count <= 0 && mustDeleteTileId == 0) {
            return;
        }
        
        query = "DELETE FROM CurrentEvent WHERE ";
        bool isFirstQuery = true;

        //main.csの執行中に、強制的に処理を変更する必要が出てきたとき、このIDだけは削除する
        if (mustDeleteTileId != 0) {
            query = query + "eventId == " + mustDeleteTileId.ToString();

            isFirstQuery = false;

            // Dropping the cached node matters because SetEventToEventManager skips any tile
            // already in eventDic, so without this call the stale steps would be kept.
            SingletonMonoBehaviour<EventManager>.Instance.DeleteEventNodeClass (mustDeleteTileId);
        }

        // tmpId holds the previous row's eventId so that repeats can be skipped.
        int tmpId = 0; //EventManagerのdicのチェックをするイベント変数を一時的に保存
        foreach (DataRow objEventRecord in objEventTable.Rows) {
            if (isFirstQuery) {
                isFirstQuery = false;
            }
            else {
                // Only the previous row is compared, so a repeated id is skipped only when the
                // rows are adjacent. For example, ids 4, 4, 9 give "eventId == 4 OR eventId == 9".
                if (tmpId == (int)objEventRecord["eventId"]) { continue; }
                else { query = query + " OR "; }
            }
            tmpId = (int)objEventRecord["eventId"];
            query = query + "eventId == " + tmpId.ToString();

            // Each distinct run of an id reaches this call once, because adjacent repeats hit the
            // continue first.
            SingletonMonoBehaviour<EventManager>.Instance.DeleteEventNodeClass ((int)objEventRecord["eventId"]);
        }
        
        // The delete runs before the inserts so that the section's events replace, rather than add
        // to, what CurrentEvent held for these ids.
        sqlDB.ExecuteNonQuery (query);

        sqlDB.transactionStart();
        foreach (DataRow objEventRecord in objEventTable.Rows) {
            // CurrentEvent keeps one text per row, so the language is fixed when the row is
            // copied. With "CH", the eventCommandCH and mainTextCH columns fill the eventCommand
            // and mainText slots.
            if (CurrentState.Language == "CH") {
                // The two texts sit inside double quotes. EscapeSqlText doubles any embedded
                // double quote so the literal is not cut short.
                query = string.Format("INSERT INTO CurrentEvent VALUES (null, {0}, {1}, {2}, {3}, \"{4}\", \"{5}\");",
                    (int)objEventRecord["eventId"], (int)objEventRecord["mapId"], (int)objEventRecord["orderId"],
                    (int)objEventRecord["eventType"], EscapeSqlText((string)objEventRecord["eventCommandCH"]), EscapeSqlText((string)objEventRecord["mainTextCH"]));
            }
            else {
                query = string.Format("INSERT INTO CurrentEvent VALUES (null, {0}, {1}, {2}, {3}, \"{4}\", \"{5}\");",
                    (int)objEventRecord["eventId"], (int)objEventRecord["mapId"], (int)objEventRecord["orderId"],
                    (int)objEventRecord["eventType"], EscapeSqlText((string)objEventRecord["eventCommand"]), EscapeSqlText((string)objEventRecord["mainText"]));
            }

            sqlDB.ExecuteNonQueryEx (query);
        }
        sqlDB.transactionCommit();
    }
    
    //スリープ中に、SQLデータベースからEventManager.csでEventNodeの作成。
    public void UpdateDBEvent () {
        // Builds nodes for every object tile on the current map, plus the key -LastMapId (map 12
        // gives -12), which is looked up as an eventId like any tile. Tiles that are already
        // cached are left unchanged.
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);

        foreach (int tileId in SingletonMonoBehaviour<MapManager>.Instance.objDic.Keys) {
            SetEventToEventManager (sqlDB, tileId);
        }
        SetEventToEventManager (sqlDB, -DataManager.LoadData.LastMapId);
    }
    
    /// <summary>
    /// Returns false when the tile is already cached or has no matching rows, and true after it
    /// creates a node. Rows match on eventId, and on mapId being 0 or the current map, so mapId 0
    /// rows apply on every map. orderId sets the step order. Only the single eventCommand and
    /// mainText columns are read, because the language was already chosen when the rows were
    /// copied.
    /// </summary>
    private bool SetEventToEventManager (SqliteDatabase sqlDB, int tileId) {
            
        //キャッシュにcacheされていないものだけ
        if (SingletonMonoBehaviour<EventManager>.Instance.eventDic.ContainsKey(tileId)) { return false; }

        string query = string.Format("SELECT eventType, eventCommand, mainText FROM CurrentEvent WHERE eventId == {0} AND (mapId == 0 OR mapId == {1}) ORDER BY orderId ASC;",
                tileId, DataManager.LoadData.LastMapId);

        DataTable objEventTable = sqlDB.ExecuteQuery(query);

        // Returning before the node is created leaves the tile uncached, so the next call queries
        // it again.
        if (objEventTable.Rows.Count <= 0) { return false; }

        
        //EventManager.csへEventの格納
        SingletonMonoBehaviour<EventManager>.Instance.CreateEventNodeClass (tileId, objEventTable.Rows.Count);

        // numListNum is the next step index, starting at 0. It advances only when a branch below
        // matches, while the node is created with the full row count.
        int numListNum = 0;
        foreach (DataRow objEventRecord in objEventTable.Rows) {
            // eventType picks the EventManager call, and several types share a method. Types 0 and
            // 1 go to talk and proceed. Types 2, 14, 18, 19, 24 and 25 all go to AddMoveEvent with
            // move kinds 0, 1, 2, 3, 1 and 3, and pass true as the last argument only for 24 and
            // 25.
            if ((int) objEventRecord["eventType"] == 0) {
                // Type 0 is the only branch that passes mainText as well as eventCommand.
                SingletonMonoBehaviour<EventManager>.Instance.AddTalkEvent (tileId, numListNum,
                                                (string) objEventRecord["eventCommand"], (string) objEventRecord["mainText"]);
                numListNum++;
            }
            //移動以外のON処理
            else if ((int) objEventRecord["eventType"] == 1) {
                // For types 1, 17, 21, 30 and 31, eventCommand must be an integer string.
                // Int32.Parse throws on anything else, and the exception leaves this node created
                // but only partly filled.
                SingletonMonoBehaviour<EventManager>.Instance.AddProceedEvent (tileId, numListNum, Int32.Parse((string) objEventRecord["eventCommand"]), false);

                numListNum++;
            }
            //移動ON処理
            else if ((int) objEventRecord["eventType"] == 2) {
                // Move kind 0 with the last argument false.
                SingletonMonoBehaviour<EventManager>.Instance.AddMoveEvent (tileId, numListNum, (string) objEventRecord["eventCommand"], 0,    //第2引数 = 移動種類
                                                                                    false);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 3) {
                SingletonMonoBehaviour<EventManager>.Instance.AddSceneEffectEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);
                
                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 4) {
                SingletonMonoBehaviour<EventManager>.Instance.AddMapMoveAndSceneEffectEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 5) {
                SingletonMonoBehaviour<EventManager>.Instance.AddChangePlayerImageEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 6) {
                SingletonMonoBehaviour<EventManager>.Instance.AddMoveCameraEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 7) {
                SingletonMonoBehaviour<EventManager>.Instance.AddReturnCameraEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 8) {
                // Type 8 is the only branch that passes no eventCommand.
                SingletonMonoBehaviour<EventManager>.Instance.AddLeaveCameraEvent (tileId, numListNum);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 9) {
                // Rotation with false; type 26 makes the same call with true.
                SingletonMonoBehaviour<EventManager>.Instance.AddRotateEvent (tileId, numListNum, (string) objEventRecord["eventCommand"],
                                                                              false);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 10) {
                SingletonMonoBehaviour<EventManager>.Instance.AddBalloonAnimEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 11) {
                SingletonMonoBehaviour<EventManager>.Instance.AddDeleteChrEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 12) {
                SingletonMonoBehaviour<EventManager>.Instance.AddWaitTimeEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 13) {
                SingletonMonoBehaviour<EventManager>.Instance.AddCreateNewChrEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 14) {
                // Move kind 1 with false; type 24 makes the same call with true.
                SingletonMonoBehaviour<EventManager>.Instance.AddMoveEvent (tileId, numListNum, (string) objEventRecord["eventCommand"], 1,  //第二引数 = 移動フラグ
                                                                                    false);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 15) {
                SingletonMonoBehaviour<EventManager>.Instance.AddSoundClipEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 16) {
                SingletonMonoBehaviour<EventManager>.Instance.AddTitleCallEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 17) {
                // Same call as type 1, but the last argument is true.
                SingletonMonoBehaviour<EventManager>.Instance.AddProceedEvent (tileId, numListNum, Int32.Parse((string) objEventRecord["eventCommand"]), true);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 18) {
                SingletonMonoBehaviour<EventManager>.Instance.AddMoveEvent (tileId, numListNum, (string) objEventRecord["eventCommand"], 2,    //第2引数 = 移動種類
                                                                                    false);
                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 19) {
                // Move kind 3 with false; type 25 makes the same call with true.
                SingletonMonoBehaviour<EventManager>.Instance.AddMoveEvent (tileId, numListNum, (string) objEventRecord["eventCommand"], 3,    //第2引数 = 移動種類
                                                                                    false);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 20) {
                SingletonMonoBehaviour<EventManager>.Instance.AddImmediatelyMove (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 21) {
                // The parsed integer is passed instead of the raw string.
                SingletonMonoBehaviour<EventManager>.Instance.AddSceneEffect2Event (tileId, numListNum, Int32.Parse((string) objEventRecord["eventCommand"]));

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 22) {
                SingletonMonoBehaviour<EventManager>.Instance.AddIdleForNextTouchEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 23) {
                SingletonMonoBehaviour<EventManager>.Instance.AddSeriesMoveEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 24) {
                // Repeats type 14, move kind 1, with the last argument true.
                SingletonMonoBehaviour<EventManager>.Instance.AddMoveEvent (tileId, numListNum, (string) objEventRecord["eventCommand"], 1,  //第二引数 = 移動フラグ
                                                                                    true);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 25) {
                // Repeats type 19, move kind 3, with the last argument true.
                SingletonMonoBehaviour<EventManager>.Instance.AddMoveEvent (tileId, numListNum, (string) objEventRecord["eventCommand"], 3,    //第2引数 = 移動種類
                                                                                    true);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 26) {
                SingletonMonoBehaviour<EventManager>.Instance.AddRotateEvent (tileId, numListNum, (string) objEventRecord["eventCommand"],
                                                                              true);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 27) {
                SingletonMonoBehaviour<EventManager>.Instance.AddMotionAnimEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 28) {
                SingletonMonoBehaviour<EventManager>.Instance.AddExtraMoveEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 29) {
                SingletonMonoBehaviour<EventManager>.Instance.AddLayerSetEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 30) {
                // Like types 31 and 21, this passes eventCommand parsed as an integer.
                SingletonMonoBehaviour<EventManager>.Instance.AddChangeMapImageSetEvent (tileId, numListNum, Int32.Parse((string) objEventRecord["eventCommand"]));

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 31) {
                SingletonMonoBehaviour<EventManager>.Instance.AddControlElevatorEvent (tileId, numListNum, Int32.Parse((string) objEventRecord["eventCommand"]));

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 32) {
                SingletonMonoBehaviour<EventManager>.Instance.AddViewDateTextEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }
            else if ((int) objEventRecord["eventType"] == 33) {
                SingletonMonoBehaviour<EventManager>.Instance.AddChangeMapTitleTextEvent (tileId, numListNum, (string) objEventRecord["eventCommand"]);

                numListNum++;
            }

        }
        
        // Reached for every row count above zero, even when no row matched a known type.
        // UpdateDBEvent ignores the result.
        return true;
    }

    //テーブルからマップ移動イベントを取得
    public int[] SelectMapMoveEvent (int entranceId) {
        // Reads the origin database directly, not the working copy.
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.ORIGIN_DB_NAME);
        string query = string.Format("SELECT * FROM MapMoveEvent WHERE entranceId == {0};", entranceId);

        DataTable dataTable = sqlDB.ExecuteQuery(query);

        // Only the first matching row is used. If no row has this entranceId, Rows[0] throws.
        int mapId = (int) dataTable.Rows[0]["mapId"];
        int posX = (int) dataTable.Rows[0]["posX"];
        int posY = (int) dataTable.Rows[0]["posY"];
        int rotate = (int) dataTable.Rows[0]["rotate"];

        // Callers read the result by position: 0 is the map, 1 is x, 2 is y, 3 is rotate.
        return new int [4] { mapId, posX, posY, rotate };
    }

    //セーブデータLoad時にUIにあるText情報を取得
    public void LoadSaveSlotTextData () {
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);

        string query = "SELECT * FROM SaveSlot WHERE id >= 0 ORDER BY id ASC;";

        DataTable table = sqlDB.ExecuteQuery(query);

        // Only slots with useData 1 update the arrays; the others keep whatever the arrays already
        // held. Each row's id is used directly as the index, so ids must run from 0 to MAX_SLOT -
        // 1.
        foreach (DataRow row in table.Rows) {
            if ((int)row["useData"] == 1) {
                CurrentState.SaveSlotUse[(int)row["id"]] = true;
                CurrentState.SaveSlotTitle[(int)row["id"]] = (string)row["titleText"];
                CurrentState.SaveSlotDate[(int)row["id"]] = (string)row["dateText"];
            }
        }
    }

    //セーブ用ID、titleTextとdateTextはSetController.csで参照して表記
    public void WriteSaveSlotData (int id, int useData, string titleText, string dateText, int lastGameSection, int lastGameChapter,
                                    int lastPlayerX, int lastPlayerY, int lastMapId, int lastRotate, int lastShape, int lastMusic,
                                    int isInterlude, int lastElevatorState) {
        // Saves slot id in four stages: update its SaveSlot row, replace the CurrentMapObj rows
        // for objects on the current map with their live state, copy CurrentEvent and
        // CurrentMapObj into the slot's own tables, then update the CurrentState arrays.
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);

        // Placeholder {0} is the id in the WHERE clause, so argument order must match the numbered
        // SET columns. Only the two text fields are quoted and escaped.
        string query = string.Format("UPDATE SaveSlot SET useData = {1}, titleText = \"{2}\", dateText = \"{3}\", lastGameSection = {4}, lastGameChapter = {5}, lastPlayerX = {6}, lastPlayerY = {7}, lastMapId = {8}, lastRotate = {9}, lastShape = {10}, lastMusic = {11}, isInterlude = {12}, lastElevatorState = {13} WHERE id = {0};",
                                        id, useData, EscapeSqlText(titleText), EscapeSqlText(dateText), lastGameSection, lastGameChapter, lastPlayerX, lastPlayerY, lastMapId, lastRotate, lastShape, lastMusic, isInterlude, lastElevatorState);
        sqlDB.ExecuteNonQuery(query);

        //CurrentMapObjからラストフロア上のMapObjを削除
        query = "DELETE FROM CurrentMapObj WHERE ";
        // This builds the same OR-joined delete, keyed by each live object's objId.
        bool isFirstQuery = true;
        foreach (KeyValuePair<int, MapObject> mapObj in SingletonMonoBehaviour<MapManager>.Instance.objDic) {
            if (isFirstQuery) {
                isFirstQuery = false;
            }
            else {
                query = query + " OR ";
            }

            query = query + "objId == " + mapObj.Value.objId.ToString();
        }
        // When objDic is empty no term was added, and the bare "WHERE " would be invalid SQL, so
        // the delete is skipped.
        if (!isFirstQuery) {
            sqlDB.ExecuteNonQuery(query);
        }

        sqlDB.transactionStart();
        foreach (KeyValuePair<int, MapObject> mapObj in SingletonMonoBehaviour<MapManager>.Instance.objDic) {
            // Adding 4 stores hasEvent inside the rotate column. For example, rotate 2 with an
            // event is saved as 6.
            int tmpRotate = mapObj.Value.rotate;
            if (mapObj.Value.hasEvent) {
                tmpRotate += 4;
            }
            // mapId comes from LoadData.LastMapId rather than from the object, and the aiType,
            // moveX and moveY slots are written as 0.
            query = string.Format(
                                    "INSERT INTO CurrentMapObj VALUES (null, {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10});",
                                    mapObj.Value.objId,
                                    DataManager.LoadData.LastMapId,
                                    mapObj.Value.currentGridPosition.x,
                                    mapObj.Value.currentGridPosition.y,
                                    mapObj.Value.objType,
                                    mapObj.Value.objNameId,
                                    tmpRotate,
                                    0,
                                    0,
                                    0,
                                    mapObj.Value.delSection
                                );
            
            sqlDB.ExecuteNonQueryEx (query);
        }
        sqlDB.transactionCommit();

        //ダンプデータを作成(CurrentEvent & CurrentMapObj)
        query = string.Format("SELECT COUNT(*) FROM sqlite_master WHERE type='table' and name='Slot{0}Event';", id);
        // A count of 1 means an earlier save to this slot. That table is dropped first because
        // CREATE TABLE fails when the name already exists.
        DataTable dataTable = sqlDB.ExecuteQuery(query);
        if ((int) dataTable.Rows[0]["COUNT(*)"] == 1) {
            query = string.Format("DROP TABLE Slot{0}Event;", id);
            sqlDB.ExecuteNonQuery(query);
        }
        query = string.Format("SELECT COUNT(*) FROM sqlite_master WHERE type='table' and name='Slot{0}MapObj';", id);
        dataTable = sqlDB.ExecuteQuery(query);
        if ((int) dataTable.Rows[0]["COUNT(*)"] == 1) {
            query = string.Format("DROP TABLE Slot{0}MapObj;", id);
            sqlDB.ExecuteNonQuery(query);
        }

        // CREATE TABLE AS SELECT copies the rows as they are now, so later changes to the Current
        // tables leave the slot snapshot unchanged.
        query = string.Format("CREATE TABLE Slot{0}Event AS SELECT * FROM CurrentEvent;", id);
        sqlDB.ExecuteNonQuery(query);

        query = string.Format("CREATE TABLE Slot{0}MapObj AS SELECT * FROM CurrentMapObj;", id);
        sqlDB.ExecuteNonQuery(query);

        // Updating the arrays here keeps the slot list in step without another
        // LoadSaveSlotTextData call. id must be below MAX_SLOT.
        CurrentState.SaveSlotUse[id] = true;
        CurrentState.SaveSlotTitle[id] = titleText;
        CurrentState.SaveSlotDate[id] = dateText;
    }

    public void ReadAndCopySaveData (int id) {
        // Restores slot id's snapshot into CurrentEvent and CurrentMapObj, replacing all their
        // rows. A slot not marked in SaveSlotUse, which a save or LoadSaveSlotTextData must have
        // set, is left untouched.
        if (!CurrentState.SaveSlotUse[id]) { return; }

        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);

        //CurrentEventの取得
        string query = string.Format("SELECT * FROM Slot{0}Event WHERE 1;", id);
        // The snapshot is read into memory before its Current table is cleared.
        DataTable objEventTable = sqlDB.ExecuteQuery(query);

        query = "DELETE FROM CurrentEvent WHERE 1;";
        sqlDB.ExecuteNonQuery(query);

        sqlDB.transactionStart();
        foreach (DataRow objEventRecord in objEventTable.Rows) {
            // Values read back hold plain double quotes again, so they must be escaped again
            // before being placed in the quoted literal. The text keeps the language it had when
            // the slot was saved.
            query = string.Format("INSERT INTO CurrentEvent VALUES (null, {0}, {1}, {2}, {3}, \"{4}\", \"{5}\");",
                    (int)objEventRecord["eventId"], (int)objEventRecord["mapId"], (int)objEventRecord["orderId"],
                    (int)objEventRecord["eventType"], EscapeSqlText((string)objEventRecord["eventCommand"]), EscapeSqlText((string)objEventRecord["mainText"]));
            
            sqlDB.ExecuteNonQueryEx (query);
        }
        sqlDB.transactionCommit();

        //CurrentObjの取得
        query = string.Format("SELECT * FROM Slot{0}MapObj WHERE 1;", id);
        objEventTable = sqlDB.ExecuteQuery(query);

        query = "DELETE FROM CurrentMapObj WHERE 1;";
        sqlDB.ExecuteNonQuery(query);

        sqlDB.transactionStart();
        foreach (DataRow objEventRecord in objEventTable.Rows) {
            // delSection is read by name here, the column that holds MapObjFlow's delPoint after
            // ChangeCurrentMapObjTable.
            query = string.Format(
                                    "INSERT INTO CurrentMapObj VALUES (null, {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10});",
                                    (int)objEventRecord["objId"],
                                    (int)objEventRecord["mapId"],
                                    (int)objEventRecord["posX"],
                                    (int)objEventRecord["posY"],
                                    (int)objEventRecord["objType"],
                                    (int)objEventRecord["objNameId"],
                                    (int)objEventRecord["rotate"],
                                    (int)objEventRecord["aiType"],
                                    (int)objEventRecord["moveX"],
                                    (int)objEventRecord["moveY"],
                                    (int)objEventRecord["delSection"]);
        
            sqlDB.ExecuteNonQueryEx (query);
        }
        sqlDB.transactionCommit();
    }

    //セーブデータLoad時に、SaveSlotテーブルから値取得してDataManager.LoadDataを更新(CurrentEvent & CurrentObjを登録してから呼び出し)
    public void ReadSaveSlotData (int id) {
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);

        // A row with this id must exist, or Rows[0] throws. LoadData changes only in memory;
        // DataManager.SaveCurrentData is what writes it to PlayerPrefs. LastMapTitle and
        // PlayerWalkSpeed are left as they were.
        string query = string.Format("SELECT * FROM SaveSlot WHERE id == {0};", id);
        DataTable table = sqlDB.ExecuteQuery(query);

        DataManager.LoadData.LastGameSection = (int) table.Rows[0]["lastGameSection"];
        DataManager.LoadData.LastGameChapter = (int) table.Rows[0]["lastGameChapter"];
        DataManager.LoadData.LastMapId = (int) table.Rows[0]["lastMapId"];
        DataManager.LoadData.LastGridPositionX = (int) table.Rows[0]["lastPlayerX"];
        DataManager.LoadData.LastGridPositionY = (int) table.Rows[0]["lastPlayerY"];
        DataManager.LoadData.LastRotate = (int) table.Rows[0]["lastRotate"];
        DataManager.LoadData.LastShape = (int) table.Rows[0]["lastShape"];
        DataManager.LoadData.LastMusic = (int) table.Rows[0]["lastMusic"];
        // Any nonzero stored value reads as true.
        DataManager.LoadData.IsInterlude = ((int) table.Rows[0]["isInterlude"] == 0) ? false : true;
        DataManager.LoadData.LastElevatorState = (int) table.Rows[0]["lastElevatorState"];
    }

    public void WriteGameState (int id, int value1) {
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);

        // The row is written for any id, but only the three known ids below are mirrored into
        // CurrentState. For the two flags, any nonzero value means true, so 2 acts like 1.
        string query = string.Format("UPDATE GameState SET value1 = {1} WHERE id = {0};", id, value1);
        sqlDB.ExecuteNonQuery(query);

        //値変更
        if (id == (int)ConstUtil.DB.GAME_STATE.GAME_CLEAR) { 
            CurrentState.GameClear = (value1 == 0) ? false : true;
        }
        else if (id == (int)ConstUtil.DB.GAME_STATE.COIN) {
            CurrentState.Coin = value1;
        }
        else if (id == (int)ConstUtil.DB.GAME_STATE.REVIEW) {
            CurrentState.Review = (value1 == 0) ? false : true;
        }
    }

    public void ReadGameState () {
        SqliteDatabase sqlDB = new SqliteDatabase(ConstUtil.Game.DB_NAME);

        // Rows are indexed by position, so each GAME_STATE value matches its id only when the ids
        // start at 0 with no gaps. For example, rows 0 to 3 put id 2 at Rows[2].
        string query = "SELECT * FROM GameState WHERE id <= 3 ORDER BY id ASC;";
        DataTable table = sqlDB.ExecuteQuery(query);
        CurrentState.GameClear = ((int)table.Rows[(int)ConstUtil.DB.GAME_STATE.GAME_CLEAR]["value1"] == 0) ? false : true;
        CurrentState.Coin = (int)table.Rows[(int)ConstUtil.DB.GAME_STATE.COIN]["value1"];
        CurrentState.Review = ((int)table.Rows[(int)ConstUtil.DB.GAME_STATE.REVIEW]["value1"] == 0) ? false : true;
    }

    private static string EscapeSqlText (string text) {
        // For example, a"b becomes a""b. null stays null, and string.Format writes a null argument
        // as empty text between the quotes.
        return (text == null) ? null : text.Replace("\"", "\"\"");
    }
}
