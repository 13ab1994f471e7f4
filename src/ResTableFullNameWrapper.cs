/*
 * Builds resource names by adding fixed prefixes and suffixes to plain names, and reads per-job
 * state tables and generic tables through ResTableContainer. Most methods are single string.Format
 * calls. The state-table readers first form the table name "{job}_state" and then read a row such
 * as actionFullName across the state columns. Action names get an @ prefix, and
 * ParseActionFullName splits a packed action string into a list and reports which separator it
 * found as an ActionType.
 */
using System.Collections.Generic;
using UnityEngine;
using LocalUtils;

public static class ResTableFullNameWrapper {
    public static string GetModFullName(string actorName)
    {
        // Reads job and modName from the actor table; for an unknown actor both are null, and
        // string.Format renders null as empty text, giving "mod__".
        IResTable actorTbl = ResTableContainer.GetTable(ResTableContainer.actor);
        string job = actorTbl.Get(actorName, ResTableContainer.actor_job);
        string modName = actorTbl.Get(actorName, ResTableContainer.actor_modName);
        return GetModFullName(job, modName);
    }
        
    // mod_尹力_body
    public static string GetModFullName(string jobName, string modName) {
        return string.Format("mod_{0}_{1}", jobName, modName);
    }

    // dongfangbubai_head
    public static string GetTransformFullName_head(string modName) {
        return string.Format("{0}_head", modName);
    }

    // dongfangbubai_body
    public static string GetTransformFullName_body(string modName) {
        return string.Format("{0}_body", modName);
    }

    // dongfangbubai_all
    public static string GetTransformFullName_all(string modName) {
        return string.Format("{0}_all", modName); 
    }

    // @hero1_4_stand
    public static string AjustActionFullName(string actionFullName) {
        if (string.IsNullOrEmpty(actionFullName))
            return null;
        return string.Format("@{0}", actionFullName);
    }

    // skill_尹力_平斩
    public static string GetSkillFullName(string jobName, string skillName) {
        // Names that already contain "skill_def_" pass through unchanged; others get the job
        // prefix, so job hero1 and skill slash give "skill_hero1_slash". A null skillName throws
        // at Contains.
        if (skillName.Contains("skill_def_"))
            return skillName;
        return string.Format("skill_{0}_{1}", jobName, skillName);
    }

    // mat_dongfangbubai
    public static string GetMatFullName(string matName) {
        return string.Format("mat_{0}", matName);
    }

    // tex_dongfangbubai
    public static string GetTexFullName(string texName) {
        return string.Format("tex_{0}", texName);
    }

    // scene_qilima_diao
    public static string GetSceneFullName(string sceneName) {
        return string.Format("scene_{0}", sceneName);
    }

    public static string GetLightmapFullName(string sceneFullName, LightmapTime time, int id = 0, bool isMulti = false) {
        // Single lightmaps get no number, while multi ones append id + 1, so id 0 becomes suffix
        // _1: scene_a, Night, id 2 and multi gives "lm_night_scene_a_3". Any LightmapTime other
        // than Day or Night yields null.
        if (!isMulti) {
            switch (time) {
            case LightmapTime.Day:
                return string.Format("lm_day_{0}", sceneFullName);
            case LightmapTime.Night:
                return string.Format("lm_night_{0}", sceneFullName);
            default:
                return null;
            }
        } else {
            switch (time) {
            case LightmapTime.Day:
                return string.Format("lm_day_{0}_{1}", sceneFullName, id + 1);
            case LightmapTime.Night:
                return string.Format("lm_night_{0}_{1}", sceneFullName, id + 1);
            default:
                return null;
            }
        }
    }

    // hero1_yinli_state
    public static string GetJobStateTblName(string jobName) {
        return string.Format("{0}_{1}", jobName, ResTableContainer.state);
    }

    /// <summary>
    /// Differs from GetFxFullName below only in letter case; this one takes no job and uses the
    /// "fx_scene_" prefix.
    /// </summary>
    public static string GetFXFullName(string fxName) {
        return string.Format("fx_scene_{0}", fxName);
    }

    // fx_person_尹力_shootLeftHandFxFullName
    public static string GetFxFullName(string jobName, string fxName) {
        return string.Format("fx_person_{0}_{1}", jobName, fxName);
    }

    // sound_shout_1
    public static string GetSoundFullName(string soundName) {
        return string.Format("sound_{0}", soundName);
    }

    /* for example:
       actionFullName = "show_idle_1,show_idle_1,show_idle_2"; -> result is ["show_idle_1", "show_idle_1", "show_idle_2"]; return ActionType.Rand;
       actionFullName = "show_standIn'show_stand'show_standOut"; -> result is ["show_standIn", "show_stand",  "show_standOut"]; return ActionType.SeqLoop;
       actionFullName = "show_atk1"; -> result is ["show_atk1"]; return ActionType.Single;
    */
    public static ActionType ParseActionFullName(string actionFullNames, List<string> result)
    {
        result.Clear();
        // Commas are checked first, so a string with both separators is split on commas only:
        // "a'b,c" gives ["a'b", "c"] as Rand. Empty pieces are dropped, so "a,,b" gives two
        // entries.
        if (actionFullNames.Contains(",")) // ,for rand
        {
            string[] actions = actionFullNames.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            result.AddRange(actions);
            return ActionType.Rand;
        }
        else if (actionFullNames.Contains("'")) // '+ for one by one with loop
        {
            string[] actions = actionFullNames.Split(new char[] { '\'' }, System.StringSplitOptions.RemoveEmptyEntries);
            result.AddRange(actions);
            return ActionType.SeqLoop;
        }
        else
        {
            // With no separator the whole string is one entry, even when it is empty; a null input
            // has already thrown at Contains.
            result.Add (actionFullNames);
            return ActionType.Single;
        }
    }

    public static float GetSoundDelaySecFromStateTbl(string jobName, string state) {
        string jobState = GetJobStateTblName(jobName);
        IResTable stateTbl = ResTableContainer.GetTable(jobState);
        if (stateTbl == null) {
            Debug.LogError(string.Format("no state table for jobstate {0}", jobState));
            return 0;
        }
        // State tables have kinds of data as rows and states as columns, so the row key comes
        // first and the state second. The cell is passed to Utils.TryParse along with 0f.
        return Utils.TryParse(stateTbl.Get(ResTableContainer.jobState_row_soundDelaySec, state), 0f);
    }

    public static string GetResFullNameFromStateTbl(string jobName, string state, ResType type) {
        string jobState = GetJobStateTblName(jobName);
        IResTable stateTbl = ResTableContainer.GetTable(jobState);
        string result = null;
        string column = null;
        if (stateTbl != null) {
            // For a ResType other than these three, column stays null and the lookup gets a null
            // key, which TableRec.Get answers with null.
            switch (type)
            {
                case ResType.Action:
                    column = ResTableContainer.jobState_row_actionFullName;
                    break;
                case ResType.Fx:
                    column = ResTableContainer.jobState_row_fxFullName;
                    break;
                case ResType.Sound:
                    column = ResTableContainer.jobState_row_soundFullName;
                    break;
            }
            result = stateTbl.Get(column, state);
            // Only action names get the @ prefix, and only when a value was found; for example,
            // "atk1" becomes "@atk1".
            if (type == ResType.Action && !string.IsNullOrEmpty(result))
                result = AjustActionFullName(result);
        } else {
            Debug.LogError(string.Format("no state table for jobstate {0}", jobState));
        }
        return result;
    }

    public static float[] GetSoundDelaySecsFromStateTbl(string jobName) {
        string jobState = GetJobStateTblName(jobName);
        IResTable stateTbl = ResTableContainer.GetTable(jobState);
        if (stateTbl == null) {
            Debug.LogError(string.Format("no state table for jobstate {0}", jobState));
            return null;
        }

        // Gives one value per state column of the soundDelaySec row. That row must exist, because
        // GetRowAll returns null for an unknown key and Length would then throw.
        string[] finalResult = stateTbl.GetRowAll(ResTableContainer.jobState_row_soundDelaySec);
        int resTotal = finalResult.Length;
        float[] result = new float[resTotal];
        for (int i = 0; i < resTotal; i++)
            result[i] = Utils.TryParse(finalResult[i], 0f);
        return result;
    }

    public static string[] GetResFullNamesFromStateTbl(string jobName, ResType type) {
        string jobState = GetJobStateTblName(jobName);
        IResTable stateTbl = ResTableContainer.GetTable(jobState);
        string[] result = null;
        string column = null;
        if (stateTbl != null) {
            switch (type)
            {
                case ResType.Action:
                    column = ResTableContainer.jobState_row_actionFullName;
                    break;
                case ResType.Fx:
                    column = ResTableContainer.jobState_row_fxFullName;
                    break;
                case ResType.Sound:
                    column = ResTableContainer.jobState_row_soundFullName;
                    break;
            }
            // type must be Action, Fx or Sound, because column is passed straight to GetRowAll as
            // the key. Empty cells are kept as they are, and only non-empty ones get the @ prefix.
            result = stateTbl.GetRowAll(column);
            if (type == ResType.Action)
            {
                for (int i = 0; i < result.Length; i++)
                {
                    if (!string.IsNullOrEmpty(result[i]))
                        result[i] = AjustActionFullName(result[i]);
                }
            }
        } else {
            Debug.LogError(string.Format("no state table for jobstate {0}", jobState));
        }
        return result;
    }

    public static string GetItem(string tblName, string key, string colName) {
        // An empty key returns string.Empty, not null, without touching the table. tblName must
        // name a loaded table, because GetTable returns null for an unknown one.
        if (string.IsNullOrEmpty(key)) return string.Empty;
        IResTable itemTbl = ResTableContainer.GetTable(tblName);
        return itemTbl.Get(key, colName);
    }

    public static int GetIntItem(string tblName, string key, string colName) {
        string item = GetItem(tblName, key, colName);
        // int.MinValue marks a missing or empty value, logged with Debug.Log rather than as an
        // error. Otherwise int.Parse must succeed: "12" gives 12, but "1.5" throws
        // FormatException.
        if (string.IsNullOrEmpty(item)) {
            Debug.Log(string.Format("tblName: {0}, key: {1}, colName: {2} is not defined.", tblName, key, colName));
            return int.MinValue;
        }
        return int.Parse(item);
    }
}
