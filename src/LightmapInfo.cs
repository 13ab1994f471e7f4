/*
 * Protobuf-net records of how each renderer in a scene uses lightmaps: its path below the scene
 * root, its lightmap index and its tiling/offset vector split into four floats. LightmapInfos
 * groups these lists by scene name into one saved file.
 */
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

[ProtoContract]
public class LightmapInfos
{
	[ProtoMember(1, IsRequired=true)]
	public Dictionary<string, List<LightmapInfo>> dict = new Dictionary<string, List<LightmapInfo>>();
}

[ProtoContract]
public class LightmapInfo
{
	[ProtoMember(1, IsRequired=true)]
	public string nameFromRoot;

	[ProtoMember(2, IsRequired=true)]
	public int index;

	[ProtoMember(3, IsRequired=true)]
	public float scaleOffsetX;
	[ProtoMember(4, IsRequired=true)]
	public float scaleOffsetY;
	[ProtoMember(5, IsRequired=true)]
	public float scaleOffsetZ;
	[ProtoMember(6, IsRequired=true)]
	public float scaleOffsetW;

	/// <summary>
	/// protobuf-net needs this constructor to create instances while reading.
	/// </summary>
	public LightmapInfo()
	{

	}

	public LightmapInfo(string rootName, Renderer renderer)
	{
		nameFromRoot = DoGetNameFromRoot(rootName, renderer.transform);
		index = renderer.lightmapIndex;
		Vector4 scaleOffset = renderer.lightmapTilingOffset;
		scaleOffsetX = scaleOffset.x;
		scaleOffsetY = scaleOffset.y;
		scaleOffsetZ = scaleOffset.z;
		scaleOffsetW = scaleOffset.w;
	}

	// Get the full path to the game object relative to the named root
	public static string DoGetNameFromRoot(string rootName, Transform child)
	{
		// Example: with root Scene, the object at Scene/House/Roof yields House/Roof. If no
		// ancestor is named rootName, the path starts at the topmost object.
		if (child.parent == null || child.parent.name == rootName)
		{
			return child.name;
		}
		return DoGetNameFromRoot(rootName, child.parent) + "/" + child.name;
	}

	public override string ToString ()
	{
		return string.Format ("LightmapInfo:  nameFromRoot {0} index {1} scaleOffset ({2}, {3}, {4}, {5})",
		                      nameFromRoot, index, scaleOffsetX, scaleOffsetY, scaleOffsetZ, scaleOffsetW);
	}

}
