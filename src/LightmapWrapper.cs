/*
 * Installs lightmap textures into LightmapSettings from the shared ObjectCache, or clears them
 * when the current quality level has no lightmaps. One Bind derives the count and texture names
 * from the scene name and time; the other takes full names directly. SaveLightmapInfo captures
 * every renderer's lightmap data in a scene and merges it into the saved lmInfo file under that
 * scene's name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using LocalUtils;

public static class LightmapWrapper
{
	public static void Bind(GameObject scene, LightmapTime time)
	{
		if (QualityManager.NoLightmap) 
		{
			LightmapSettings.lightmaps = null;
			return;
		}
		
		// The count comes from the first "lm" followed by one digit in the scene name. For
		// example, city_lm3 gives 3, and a name without that pattern keeps 1.
		int lightmapCount = 1;
		
		if (scene.name.Contains ("lm")) {
			Match m = Regex.Match(scene.name, "lm[0-9]");
			if (m.Success) {
				lightmapCount = m.Value.Substring(2,1).TryParse(1);
			}
		}
		
		bool lightmapFound = true;
		
		var lightmapDatas = new LightmapData[lightmapCount];
		
		for (int i = 0; i < lightmapCount; i++)
		{
			lightmapDatas [i] = new LightmapData();
			// Only the far slot is filled. The last argument passes whether the scene has more
			// than one map.
			lightmapDatas [i].lightmapNear = null;
			lightmapDatas [i].lightmapFar = (Texture2D)ObjectCache.instance.SharedObject (
				ResTableFullNameWrapper.GetLightmapFullName(scene.name, time, i, lightmapCount > 1));
		}
		
		if (!lightmapFound) {
			Debug.LogError ("scene " + scene.name + " has no lightmap.");
		} else {
			LightmapSettings.lightmaps = lightmapDatas;
		}
	}

	public static void Bind(List<string> lightmapFullNames)
	{
		if (QualityManager.NoLightmap) 
		{
			LightmapSettings.lightmaps = null;
			return;
		}

		// An empty list installs an empty lightmap array rather than null.
		int lightmapCount = lightmapFullNames.Count;
		
		var lightmapDatas = new LightmapData[lightmapCount];
		
		for (int i = 0; i < lightmapCount; i++)
		{
			lightmapDatas [i] = new LightmapData();
			lightmapDatas [i].lightmapNear = null;
			lightmapDatas [i].lightmapFar = (Texture2D)ObjectCache.instance.SharedObject (lightmapFullNames[i]);
		}
		
		LightmapSettings.lightmaps = lightmapDatas;
	}

	public static void SetupLightmap(GameObject scene)
	{

	}


	public static void SaveLightmapInfo(GameObject scene)
	{
		string debugStr = string.Empty;
		Debug.Log("try save lightmap info of " + scene.name);

		List<Renderer> rs = new List<Renderer>(scene.GetComponentsInChildren<Renderer>());

		List<LightmapInfo> infoList = new List<LightmapInfo>();
		
		debugStr = string.Empty;
 
		Debug.Log("rList.count = " + rs.Count);
		for (int i=0; i<rs.Count; i++)
		{
			LightmapInfo info = new LightmapInfo(scene.name, rs[i]);
			infoList.Add(info);
			
			debugStr += LightmapInfo.DoGetNameFromRoot(scene.name, rs[i].transform) + "," 
				+ info.index + ","
				+ new Vector4(info.scaleOffsetX, info.scaleOffsetY, info.scaleOffsetZ, info.scaleOffsetW) + "\n";
		}



		Debug.Log("lminfo = ");
		Debug.Log(debugStr);
		// The existing set is loaded so other scenes' entries are kept; only this scene's list is
		// replaced.
		var infos = ResourceManager.instance.LoadLightmapInfos();
		if (infos == null)
		{
			infos = new LightmapInfos();
		}
		infos.dict[scene.name] = infoList;
		Debug.Log("save lightmap info of " + scene.name);
		
		MyPBFileHelper.WritePbFile<LightmapInfos>(infos, "./Assets/LocalResource.bundle/Config/lmInfo.lm", false);
	}


	public static void Clear()
	{
		LightmapSettings.lightmaps = null;
	}
}
