/*
 * Holds the names of resource tables and their columns, and loads every table from one protobuf
 * root into in-memory lookups. ResRoot pairs table names with files, each file is a list of named
 * columns, and LoadRoot turns each file into a TableRec whose first column becomes the row key.
 * GetTable loads on first use; UnloadAll resets the loaded state so the next LoadTables clears and
 * rebuilds the whole map. A lookup goes from key to row index through fastRow, then reads that
 * position from the requested column's cell list.
 */
using System;
using System.Collections.Generic;
using LocalUtils;
using UnityEngine;
using ProtoBuf;

public static class ResTableContainer {
    // table actor
    public const string actor = "actor";
    public const string actor_key_actorName = "actorName";
    /// <summary>
    /// The column text is "actorType", which differs from the constant's name.
    /// </summary>
    public const string actor_profileFullName = "actorType";
    public const string actor_atlasName = "atlasName";
    public const string actor_headFullName = "headFullName";
    public const string actor_modName = "modName";
    public const string actor_title = "title";
    public const string actor_desp = "desp";
    public const string actor_job = "job";
    public const string actor_freePower = "freePower";

    // table actor_mod
    public const string actor_mod = "actor_mod";
    public const string actor_mod_key_modFullName = "modFullName";
    public const string actor_mod_allMatFullName = "allMatFullName";
    public const string actor_mod_headMatFullName = "headMatFullName";
    public const string actor_mod_bodyMatFullName = "bodyMatFullName";

    // table actor_res
    public const string actor_res = "actor_res";
    public const string actor_res_key_actorFullName = "actorFullName";
    public const string actor_res_atk1FxFullName = "atk1FxFullName";
    public const string actor_res_atk2FxFullName = "atk2FxFullName";
    public const string actor_res_atk3FxFullName = "atk3FxFullName";
    public const string actor_res_atk4FxFullName = "atk4FxFullName";

    // table equip
    public const string equip = "equip";
    public const string equip_key_equipName = "equipName";
    public const string equip_type = "equipType";
    public const string equip_atlasName = "atlasName";
    public const string equip_iconFullName = "iconFullName";
    public const string equip_title = "title";
    public const string equip_desp = "desp";
    public const string equip_addition = "addition";

    // table equip_mod
    public const string equip_mod = "equip_mod";
    public const string equip_mod_key_equipFullName = "equipFullName";
    public const string equip_mod_fxName = "fxName";
    public const string equip_mod_modFullName = "modFullName";
    public const string equip_mod_matFullName = "matFullName";
    public const string equip_mod_scaleX = "scaleX";
    public const string equip_mod_scaleY = "scaleY";
    public const string equip_mod_scaleZ = "scaleZ";

    // table karma
    public const string karma = "karma";
    public const string karma_key_karmaName = "karmaName";
    public const string karma_title = "title";
    public const string karma_desp = "desp";

    // table mat
    public const string mat = "mat";
    public const string mat_key_matFullName = "matFullName";
    public const string mat_texFullName = "texFullName";
    public const string mat_shaderFullName = "shaderFullName";

    // table skill
    public const string skill = "skill";
    public const string skill_key_skillName = "skillName";
    public const string skill_atlasName = "atlasName";
    public const string skill_iconFullName = "iconFullName";
    public const string skill_title = "title";
    public const string skill_desp = "desp";
    public const string skill_artName = "skillArtName";

    // table skill_res
    public const string skill_res = "skill_res";
    public const string skill_res_key_skillFullName = "skillFullName";
    public const string skill_res_prepareActionFullName = "prepareActionFullName";
    public const string skill_res_showFxFullName = "prepareShowFxFullName";
    public const string skill_res_prepareFxFullName = "prepareFxFullName";
    public const string skill_res_prepareLeftHandFxFullName = "prepareLeftHandFxFullName";
    public const string skill_res_prepareRightHandFxFullName = "prepareRightHandFxFullName";
    public const string skill_res_prepareChestFxFullName = "prepareChestFxFullName";
    public const string skill_res_prepareSoundFullName = "prepareSoundFullName";
    public const string skill_res_prepareSoundDelaySec = "prepareSoundDelaySec";
    public const string skill_res_actionFullName = "actionFullName";
    public const string skill_res_shootFxFullName = "shootFxFullName";
    public const string skill_res_shootLeftHandFxFullName = "shootLeftHandFxFullName";
    public const string skill_res_shootRightHandFxFullName = "shootRightHandFxFullName";
    public const string skill_res_shootChestFxFullName = "shootChestFxFullName";
    public const string skill_res_shootSoundFullName = "shootSoundFullName";
    public const string skill_res_shootSoundDelaySec = "shootSoundDelaySec";
    public const string skill_res_flyFxFullName = "flyFxFullName";
    public const string skill_res_flySoundFullName = "flySoundFullName";
    public const string skill_res_flySoundDelaySec = "flySoundDelaySec";
    public const string skill_res_targetFxFullName = "targetFxFullName";
    public const string skill_res_targetSoundFullName = "targetSoundFullName";
    public const string skill_res_targetSoundDelaySec = "targetSoundDelaySec";
    public const string skill_res_hitFxFullName = "hitFxFullName";
    public const string skill_res_hitChestFxFullName = "hitChestFxFullName";
    public const string skill_res_hitHeadFxFullName = "hitHeadFxFullName";
    public const string skill_res_hitSoundFullName = "hitSoundFullName";
    public const string skill_res_hitSoundDelaySec = "hitSoundDelaySec";
    public const string skill_res_hitDieType = "hitDieType";
    public const string skill_res_hitActionType = "hitActionType";
    public const string skill_res_hitShakeTime = "hitShakeTime";
    public const string skill_res_hitShakeStrength = "hitShakeStrength";
    public const string skill_res_colliderFullName = "colliderFullName";
    public const string skill_res_buffHitFxFullName = "buffHitFxFullName";
    public const string skill_res_buffHitChestFxFullName = "buffHitChestFxFullName";
    public const string skill_res_buffHitHeadFxFullName = "buffHitHeadFxFullName";

    // table buff_res
    public const string buff_res = "skill_buff_res";
    public const string buff_res_key_buffId = "buffId";
    public const string buff_res_fxFullName = "fxFullName";
    public const string buff_res_posId = "posId";
    public const string buff_res_limit = "limit";
    public const string buff_res_tip = "tip";
    public const string buff_res_logo = "spriteName";

    // table spec_fx_res
    public const string spec_fx_res = "spec_fx_res";
    public const string sf_key_fxType = "fxType";
    public const string sf_fxFullName = "fxFullName";

    // talbe state
    public const string state = "state";
    public const string state_row_actionName = "actionName";
    public const string state_row_fxName = "fxName";
    public const string state_row_soundName = "soundName";
    public const string state_atk1 = "atk1";
    public const string state_atk2 = "atk2";
    public const string state_atk3 = "atk3";
    public const string state_atkAll = "atkAll";
    public const string state_hit = "hit";
    public const string state_hitLoop = "hitLoop";
    public const string state_parry = "parry";
    public const string state_prepare = "prepare";
    public const string state_stand = "stand";
    public const string state_dieFront = "dieFront";
    public const string state_dieBack = "dieBack";
    public const string state_up = "up";
    /// <summary>
    /// The column text is "win" without a digit, while the second one is "win2".
    /// </summary>
    public const string state_win1 = "win";
    public const string state_win2 = "win2";
    public const string state_run = "run";
    public const string state_stun = "stun";

    // table train
    public const string train = "train";
    public const string train_key_trainName = "trainName";
    public const string train_iconFullName = "iconFullName";
    public const string train_title = "title";
    public const string train_desp = "desp";

    // table showAni
    public const string showAni = "showAni";
    public const string showAni_Name = "name";
    public const string showAni_Prepare= "prepare";
    public const string showAni_PrepareSound = "preparesound";
    public const string showAni_Attack = "attack";
    public const string showAni_AttackSound = "attacksound";

    // table mainAni
    public const string mainAni = "mainAni";
    public const string mainAni_Name = "name";
    public const string mainAni_Stand = "stand";
    public const string mainAni_StandSound = "standsound";
    public const string mainAni_Playing = "playing";
    public const string mainAni_PlayingSound = "playingsound";
    public const string mainAni_Visit = "visit";
    public const string mainAni_VisitSound = "visitsound";

    // table job
    public const string job = "job";
    public const string job_key_jobName = "jobName";
    /// <summary>
    /// Format templates with one {0} placeholder; for example, string.Format(job_atkiStartF, 2)
    /// gives "atk2StartF".
    /// </summary>
    public const string job_atkiStartF = "atk{0}StartF";
    public const string job_atkiEndF = "atk{0}EndF";
    public const int job_maxAtkCnt = 4;

    // table jobstate
    public const string jobState_row_actionFullName = "actionFullName";
    public const string jobState_row_fxFullName = "fxFullName";
    public const string jobState_row_soundFullName = "soundFullName";
    public const string jobState_row_soundDelaySec = "soundDelaySec";

    // table pve_daguan
    public const string pveDaguan = "pve_daguan";
    public const string pveDaguan_key_id = "daguanID";
    public const string pveDaguan_logo = "logo";
    public const string pveDaguan_name = "name";
    public const string pveDaguan_title = "title";

    // table pve_xiaoguan
    public const string pveXiaoguan = "pve_xiaoguan";
    public const string pveXiaoguan_key_id = "xiaoguanID";
    public const string pveXiaoguan_title = "title";
    public const string pveXiaoguan_desc = "desc";
    public const string pveXiaoguan_x = "x";
    public const string pveXiaoguan_y = "y";
    
    // table pve_liezhuan
    public const string pve_liezhuan = "pve_liezhuan";
    public const string pve_liezhuan_key_id = "liezhuanID";
    public const string pve_liezhuan_logo = "logo";
    public const string pve_liezhuan_name = "name";
    public const string pve_liezhuan_desc = "desc";

    // table maindialog
    public const string maindialog = "dialog";
    public const string maindialog_id = "id";
    public const string maindialog_wuJiang = "wujiang";
    public const string maindialog_content = "content";
    public const string maindialog_dubbing = "dubbing";

    // table build_item
    public const string item = "item";
    public const string itemId = "itemId";
    public const string itematlasName = "atlasName";
    public const string itemLogo = "logo";
    public const string itemColor = "color";
    public const string itemName = "name";
    public const string itemDesc1 = "desc1";
    public const string itemDesc2 = "desc2";

    // table guide
    public const string guide = "guide";
    public const string guide_index = "index";

    public const string guideStep_step = "step";
    public const string guideStep_windowName = "windowName";
    public const string guideStep_objName = "objName";
    public const string guideStep_count = "count";
    public const string guideStep_sub = "sub";
    public const string guideStep_hintCond = "hintCond";
    public const string guideStep_hint = "hint";
    public const string guideStep_returnStep = "returnStep";
    public const string guideStep_pause = "pause";
    public const string guideStep_dialogName = "dialogName";
    public const string guideStep_skipReset = "skipReset";
    public const string guideStep_sound = "sound";
    public const string guideStep_doAction = "doAction";

    // table gameover
    public const string gameover = "gameover";
    public const string gameover_key_win = "win";
    public const string gameover_slowFactor = "slowFactor";
    public const string gameover_slowSec = "slowSec";
    public const string gameover_beginSlowF = "beginSlowF";
    public const string gameover_zoomInDist = "zoomInDist";
    public const string gameover_zoomTween = "zoomTweenType";
    public const string gameover_exposeFactor = "exposeFactor";

    //table scene
    public const string scene = "scene";
    public const string scene_lightmap1 = "lightmap1FullName";
    public const string scene_lightmap2 = "lightmap2FullName";
    public const string scene_fx = "fxFullName";

    // wujiang_fx
    public const string wujiangfx_batFxTbl = "wujiangfx_zd";
    public const string wujiangfx_WuJiangFxTbl = "wujiangfx";
    public const string wujiangfx_WuJiangName = "wujiang";
    public const string wujiangfx_Head = "head";
    public const string wujiangfx_Chest = "chest";
    public const string wujiangfx_ShoulderL = "shoulderL";
    public const string wujiangfx_ShoulderR = "shoulderR";
    public const string wujiangfx_Waist = "waist";
    public const string wujiangfx_ForearmL = "forearmL";
    public const string wujiangfx_ForearmR = "forearmR";


    // deploy_world_boss
    public const string dwb_tbl = "deploy_world_boss";
    public const string dwb_bossName = "bossName";
    public const string dwb_scaleX = "scaleX";
    public const string dwb_scaleY = "scaleY";
    public const string dwb_scaleZ = "scaleZ";

    // dub_table
    public const string dub_tbl = "dub_res";
    public const string dub_key_actorFullName = "actorFullName";

    // sound state table
    public const string sound_state_tbl = "sound_state";
    public const string sound_state_key_actorFullName = "actorFullName";

    /// <summary>
    /// Root message: fileNames[i] is the table name for files[i], so both lists must have the same
    /// length and order. The numbers 1 and 2 are the protobuf field tags.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class ResRoot {
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public List<string> fileNames;
        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public List<ResFile> files;
        /// <summary>
        /// Lists start empty, so a new or deserialized root never holds null lists even when a
        /// field has no entries.
        /// </summary>
        public ResRoot() {
            fileNames = new List<string>();
            files = new List<ResFile>();
        }
    }

    /// <summary>
    /// One table stored column by column; LoadRoot takes the first item as the key column.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class ResFile {
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public List<ResItem> items;
        public ResFile() {
            items = new List<ResItem>();
        }
    }

    /// <summary>
    /// key is the column name and value holds that column's cells from top to bottom; cell i of
    /// every column belongs to row i.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class ResItem {
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public string key;
        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public List<string> value;
        public ResItem() {
            value = new List<string>();
        }
    }

    /// <summary>
    /// In-memory table: col maps each non-key column to its cells, indexCol holds the key column
    /// separately, and fastRow maps each key cell to its row index. A row lookup finds the index in
    /// fastRow and reads that position from a column list, so every column must have at least as
    /// many cells as the key column, or indexing throws ArgumentOutOfRangeException.
    /// </summary>
    private class TableRec : IResTable {
        private string indexColName;
        private List<string> indexCol;
        Dictionary<string, List<string>> col;
        Dictionary<string, int> fastRow;
        string tblName;
        public TableRec(string tblName) {
            col = new Dictionary<string, List<string>>();
            fastRow = new Dictionary<string, int>();
            indexCol = new List<string>();
            this.tblName = tblName;
        }

        /// <summary>
        /// Also resets indexColName, so the assertion in SetIndexCol allows a key column to be
        /// chosen again.
        /// </summary>
        public void Clear() {
            col.Clear();
            fastRow.Clear();
            indexCol.Clear();
            indexColName = null;
        }

        /// <summary>
        /// Stores the list reference itself, not a copy; a later call with the same name replaces
        /// the column.
        /// </summary>
        public void AssignCol(string colName, List<string> items) {
            col[colName] = items;
        }

        public string[] GetCol(string columnName) {
            List<string> res;
            if (!col.TryGetValue(columnName, out res))
            {
                // SetIndexCol moved the key column out of col, so it is found here through
                // indexColName instead.
                if (columnName.Equals(indexColName))
                    res = indexCol;
                else
                    return null;
            }
            // Empty cells are dropped, so positions in the returned array do not match row
            // indexes: a column ["a", "", "b"] yields ["a", "b"].
            return res.FindAll(x => x.Length > 0).ToArray();
        }

        // 除key外某行的所有内容，按列顺序返回
        public string[] GetRowAll(string key) {
            int rowId;
            // Returns null for an unknown key; otherwise one cell per non-key column, in the order
            // col enumerates its entries.
            if (!fastRow.TryGetValue(key, out rowId))
                return null;
            List<string> ans = new List<string>(col.Count);
            AOTSafe.Foreach(col, pair => {
                if (pair.Key != indexColName)
                    ans.Add(pair.Value[rowId]);
            });
            return ans.ToArray();
        }

        // 除key外某行的所有内容，按列顺序返回(内容存入row返回， colNameOfRow存入 对应的colName)
        public bool GetRowAll(string key, List<string> row, List<string> colNameOfRow)
        {
            int rowId;
            if (!fastRow.TryGetValue(key, out rowId))
                return false;
            // Both lists are cleared only after the key is found, so on false they keep their
            // earlier contents; row[i] and colNameOfRow[i] always describe the same cell.
            row.Clear();
            colNameOfRow.Clear();
            foreach (var pair in col)
            {
                if (pair.Key != indexColName)
                {
                    row.Add(pair.Value[rowId]);
                    colNameOfRow.Add(pair.Key);
                }
            }
            return true;
        }

        /// <summary>
        /// The result has one entry per requested column, in request order: a missing column logs
        /// an error and contributes an empty string, so GetRow(k, "title", "nope") gives [title
        /// cell, ""]. An unknown key returns null. The key column counts as missing because it is
        /// no longer in col.
        /// </summary>
        public string[] GetRow(string key, params string[] columnName)
        {
            int rowId;
            if (!fastRow.TryGetValue(key, out rowId))
                return null;
            List<string> ans = new List<string>(columnName.Length);
            for (int i = 0; i < columnName.Length; i++)
            {
                List<string> ls;
                if (col.TryGetValue(columnName[i], out ls))
                    ans.Add(ls[rowId]);
                else
                {
                    Debug.LogError("columnName " + columnName[i] + " is not existed.");
                    ans.Add(string.Empty);
                }
            }
            return ans.ToArray();
        }

        public bool HasKey(string key) {
            // A null key is logged and treated as absent, because Dictionary.ContainsKey throws on
            // null.
            if (key == null) {
                Debug.LogError("key is null.");
                return false;
            }
            return fastRow.ContainsKey(key);
        }

        /// <summary>
        /// Returns null, with no log, for a null or unknown key and for an unknown column, so
        /// callers cannot tell these cases apart. Asking for the key column also gives null,
        /// because it was moved out of col.
        /// </summary>
        public string Get(string key, string columnName) {
            if (key == null)
                return null;
            int row;
            if (!fastRow.TryGetValue(key, out row))
                return null;
            List<string> ls;
            if (!col.TryGetValue(columnName, out ls))
                return null;
            return ls[row];
        }
        /// <summary>
        /// Builds fastRow from the named column's cells: cells ["a", "b"] map a to 0 and b to 1. At
        /// the first duplicate cell the whole map is emptied, and the table then answers no key
        /// lookups. The column must already be assigned, or col[colName] throws
        /// KeyNotFoundException. The assertion expects no earlier key column, so this runs once per
        /// TableRec unless Clear is called. The column then leaves col and lives only in indexCol,
        /// which keeps it out of row results.
        /// </summary>
        public void SetIndexCol(string colName) {
            List<string> cl = col[colName];
            fastRow.Clear();
            bool isOk = true;
            for (int i = 0; i < cl.Count; i++) {
                if (fastRow.ContainsKey(cl[i])) {
                    isOk = false;
                    break;
                }
                fastRow.Add(cl[i], i);
            }
            if (!isOk)
                fastRow.Clear();
            Utils.Assert(string.IsNullOrEmpty(indexColName), null);
            indexColName = colName;
            indexCol = cl;
            col.Remove(indexColName);
        }

        public string TblName {
            get {
                return tblName;
            }
        }
    }

    public const char splitMark = ';';
    const string resDir = "./Assets/LocalResource.bundle/ResTable/";
    const string resRootName = "resRoot";
    const string resSuffix = ".res";
    /// <summary>
    /// loaded guards LoadTables, and resRoot guards LoadRoot; UnloadAll resets both.
    /// </summary>
    static bool loaded;
    static ResRoot resRoot;
    /// <summary>
    /// Maps each table name to its TableRec; LoadRoot fills it and LoadTables empties it before a
    /// reload.
    /// </summary>
    static Dictionary<string, TableRec> table = new Dictionary<string, TableRec>();

    /// <summary>
    /// Does nothing while resRoot is set, so after LoadTables clears the map, a rebuild happens
    /// only if UnloadAll set resRoot to null first. For each file it creates a TableRec named by
    /// fileNames[i], copies every column in, then makes the first column the key. A file with no
    /// columns makes items[0] throw, and a repeated file name makes table.Add throw.
    /// </summary>
    static void LoadRoot() {
        if (resRoot != null)
            return;
        resRoot = SysDelegate.loadResRoot(resRootName, true);
        for (int i = 0; i < resRoot.fileNames.Count; i++) {
            TableRec tr = new TableRec(resRoot.fileNames[i]);
            table.Add(tr.TblName, tr);
            for (int j = 0; j < resRoot.files[i].items.Count; j++) {
                tr.AssignCol(resRoot.files[i].items[j].key, resRoot.files[i].items[j].value);
            }
            tr.SetIndexCol(resRoot.files[i].items[0].key);
        }
    }

    /// <summary>
    /// Only removes the entry from the map; GetTable then logs an error and returns null for that
    /// name until UnloadAll and LoadTables rebuild everything.
    /// </summary>
    static void Unload(string tableName) {
        table.Remove(tableName);
    }

    /// <summary>
    /// Leaves the map itself untouched; the existing TableRecs stay reachable until the next
    /// LoadTables clears the map and reloads.
    /// </summary>
    public static void UnloadAll() {
        loaded = false;
        resRoot = null;
    }

    public static void LoadTables() {
        // loaded is set before loading, so repeat calls do nothing until UnloadAll resets it.
        if (!loaded) {
            loaded = true;
            table.Clear();
            LoadRoot();
        }
    }

    /// <summary>
    /// Loads the tables on first use; an unknown name logs an error and returns null, which callers
    /// must check before using the table.
    /// </summary>
    public static IResTable GetTable(string tableName) {
        if (!loaded)
            LoadTables();
        TableRec tr;
        table.TryGetValue(tableName, out tr);
        if (tr == null)
            Debug.LogError("no table named by " + tableName);
        return tr;
    }
}
