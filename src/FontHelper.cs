/*
 * Subscribes to texture-rebuild events of the assigned fonts and broadcasts message 1 through
 * MsgCenterT<int> so listeners can refresh text; also finds fonts by name.
 */
using UnityEngine;
using System;

//客户端用于监听字体图集用到的FONT材质发生变化时触发
public class FontHelper : SingletonBehaviour<FontHelper> {

	public const string Font_ZhHans = "zh-Hans";
	public const string Font_Blood = "blood";

	public Font[] fonts;
	protected override void Awake()
	{
		base.Awake();
		for(int i=0; i< fonts.Length; i++)
		{
			Font font = fonts[i];
			font.textureRebuildCallback += FontMaterialChanged;
		}
	}

	public Font ActiveFont(string fontName)
	{
		for(int i=0; i<fonts.Length; i++)
		{
			// Exact, case-sensitive match; the first match wins, and null is returned when no font
			// matches.
			if(fonts[i].name.Equals(fontName))
			{
				return fonts[i];
			}
		}
		return null;
	}

	//FONT材质发生变化,需重新刷新所有动态字体
	void FontMaterialChanged()
	{
		// Unity's overloaded comparison makes a destroyed component equal null, so a late callback
		// then broadcasts nothing.
		if(this != null){
			MsgCenterT<int>.instance.Broadcast(SysMsgDef.Notify_FontTextureChanged, null);
		}
	}
}
