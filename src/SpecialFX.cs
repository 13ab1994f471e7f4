/*
 * Maps the thirteen effect ids below to prefab names read from the spec_fx_res table, and preloads
 * those prefabs through ObjectCache. The static constructor fills sf_name on first use of the
 * class, so the table must be available by then. Warmup pools cnt instances of each effect except
 * teleport, which gets one. AddToList hands all names to a caller's list.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SpecialFX
{
    public const int sf_teleport = 0;
    public const int sf_unfreeze = 1;
    public const int sf_magbite_chain = 2;
    public const int sf_purifing = 3;

    public const int sf_enbuffHalo = 4;
    public const int sf_debuffHalo = 5;

    public const int sf_hpShieldHitted = 6;
    public const int sf_magShieldHitted = 7;
    public const int sf_ctrlShieldHitted = 8;
    public const int sf_reflectHitted = 9;

    public const int sf_fullQi = 10;
    public const int sf_deadSoul = 11;

	public const int sf_phyShieldHitted = 12;

    /// <summary>
    /// sf_cnt is one more than the highest id and sizes sf_name. The fill loop starts at
    /// sf_phyShieldHitted, so that constant must remain the highest id, and a new effect also needs
    /// a line in Warmup.
    /// </summary>
    public const int sf_cnt = 13;

    public static string[] sf_name;

    static SpecialFX()
    {
        var table = ResTableContainer.GetTable("spec_fx_res");

        sf_name = new string[sf_cnt];
        for (int i = sf_phyShieldHitted; i >= sf_teleport; --i)
        {
            // Rows are keyed by the id as a decimal string, for example row 12 for
            // sf_phyShieldHitted.
            sf_name[i] = table.Get(i.ToString(), "fxFullName");
        }
    }

    public static void Warmup(int cnt)
    {
        // The teleport effect is pooled once whatever cnt is.
        ObjectCache.instance.WarmupGameObject(sf_name[sf_teleport], 1);
        ObjectCache.instance.WarmupGameObject(sf_name[sf_unfreeze], cnt);
        ObjectCache.instance.WarmupGameObject(sf_name[sf_magbite_chain], cnt);
        ObjectCache.instance.WarmupGameObject(sf_name[sf_purifing], cnt);

		ObjectCache.instance.WarmupGameObject(sf_name[sf_enbuffHalo], cnt);
		ObjectCache.instance.WarmupGameObject(sf_name[sf_debuffHalo], cnt);

        ObjectCache.instance.WarmupGameObject(sf_name[sf_hpShieldHitted], cnt);
        ObjectCache.instance.WarmupGameObject(sf_name[sf_magShieldHitted], cnt);
        ObjectCache.instance.WarmupGameObject(sf_name[sf_ctrlShieldHitted], cnt);
        ObjectCache.instance.WarmupGameObject(sf_name[sf_reflectHitted], cnt);

        ObjectCache.instance.WarmupGameObject(sf_name[sf_fullQi], cnt);
        ObjectCache.instance.WarmupGameObject(sf_name[sf_deadSoul], cnt);

        ObjectCache.instance.WarmupGameObject(sf_name[sf_phyShieldHitted], cnt);
    }

    public static void AddToList(List<string> nameList)
    {
        // Appends all sf_cnt names in id order.
        nameList.AddRange(sf_name);
    }
}
