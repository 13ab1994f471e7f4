/*
 * Holds the name of the sound table and of its id and sound columns.
 */
using UnityEngine;

internal class SoundTbl
{
    public const string soundTblName = "sound";
    public const string sound_id = "id";
    public const string sound_name = "sound";
}
