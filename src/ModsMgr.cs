/*
 * Builds a sample ModData record with fixed values and writes its JSON form to the debug log when
 * Init runs on the static Instance.
 */
using System;

using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using UnityEngine;
using ObnoVo;

public class ModsMgr
{
	public static ModsMgr Instance = new ModsMgr();

	public void Init()
	{
        string rulepath = GFileUtil.LocateFile("Mods");
        KLog.Dbg(Newtonsoft.Json.JsonConvert.SerializeObject(new ModData()
        {
            Enable = true,
            GameVersion = 0.94f,
            Version = 0.1f,
            Desc = "啊啊啊啊",
            Author = "123"
        }));
    }

	/// <summary>
	/// Mod descriptor: enable flag, game and mod version numbers, description and author.
	/// </summary>
	public class ModData
	{
		public bool Enable;
		public float GameVersion;
		public float Version;
		public string Desc;
		public string Author;
    }
}
