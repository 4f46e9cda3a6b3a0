/*
 * Keeps the game's object definitions and every live object (items, plants, buildings, spaces,
 * command markers and NPCs) in one registry. Init deserialises each ThingDef XML file into a
 * type-then-name table and then builds lookup tables for clothes colours and models, item labels,
 * material labels and which buildings produce each label. The Add* factories register new objects
 * through AddThing, which gives IDs and files each object by type and by ID; Step then updates
 * non-NPC objects a slice at a time, updates NPCs every frame and drops objects that are invalid
 * and have no command. Saving goes through GetSaveData; loading needs LoadSaveData first and then
 * AfterLoad, which rebuilds the compactly saved plants and the hotkey marks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;
namespace ObnoVo
{
    /// <summary>
    /// Instance is set in Init and cleared in Destroy, so the static accessor and WoodDef are only
    /// usable between those two calls.
    /// </summary>
    public class ThingMgr : IManagerModule
    {
        //各种名字
        private SpecialNamesDatas m_cSpecialNames;
        //限定物品
        private ArtItemDatas      m_cArtItems;
        //法宝前缀
        private KTabObject FabaoPrefix;
        /// <summary>
        /// FabaoPrefix and FabaoMid are not read in Init; RandomFabaoName opens each table the
        /// first time it needs it and keeps it.
        /// </summary>
        private KTabObject FabaoMid;

        /// <summary>
        /// True only while Step runs. AddThing checks it so that objects created during a step are
        /// not put into the lists Step is walking.
        /// </summary>
        private bool m_bIsSteping;
        /// <summary>
        /// Holds the save passed to LoadSaveData until AfterLoad reads SmallPlants and SmallHides
        /// from it and sets it back to null, so AfterLoad must come after LoadSaveData.
        /// </summary>
        private SL_Things loaddata;

        public static ThingMgr Instance { get; private set; }
        /// <summary>
        /// Resolved at the end of definition loading through GetDef, which asserts that the
        /// Item_Wood definition exists.
        /// </summary>
        public static ThingDef WoodDef { get; private set; }
        //所有物体的定义
        public Dictionary<int, Dictionary<string, ThingDef>> m_mapThingDefs = new Dictionary<int, Dictionary<string, ThingDef>>();
        /// <summary>
        /// The definition table must be filled before the calls at the end, because
        /// InitItemLableMap and InitItemProduce index m_mapThingDefs directly and look up
        /// definitions through GetDef.
        /// </summary>
        public override void Init()
		{
			ThingMgr.Instance = this;
			KLog.Log(KLogLevel.Important, "Load ThingDefs", new object[0]);
			// Clearing first lets Init run again without Dictionary.Add at the insert below
			// throwing on names that are already there.
			this.m_mapThingDefs.Clear();
			// Every .xml file under Settings/ThingDef and all its subfolders is read, in the order
			// Directory.GetFiles returns them.
			string[] files = Directory.GetFiles(GFileUtil.LocateFile("Settings/ThingDef"), "*.xml", SearchOption.AllDirectories);
			int num = 0;
			for (int i = 0; i < files.Length; i++)
			{
				// Each file has its own try, so a file that fails to parse, or that repeats a name
				// already in the same type, is logged and the remaining files still load.
				// Definitions that file added before the failure stay registered.
				try
				{
					string xmlDefs = GFileUtil.ReadTXT(files[i].Replace("\\", "/"), true);
					// An empty file is skipped without creating a serializer.
					if (xmlDefs.Length != 0)
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(ThingDefs));
						ThingDefs thingDefs = (ThingDefs)xmlSerializer.Deserialize(new StringReader(xmlDefs));
						foreach (ThingDef thingDef in thingDefs.Defs)
						{
							// A definition with Disable above zero is never registered, so a later
							// GetDef for that name fails its assert.
							if (thingDef.Disable <= 0)
							{
								if (thingDef.Collider != null)
								{
									thingDef.Collider.Init();
								}
								if (!this.m_mapThingDefs.ContainsKey((int)thingDef.Type))
								{
									this.m_mapThingDefs[(int)thingDef.Type] = new Dictionary<string, ThingDef>();
								}
								// Names only need to be unique within one type; the same name can
								// exist once as an Item and once as a Building.
								this.m_mapThingDefs[(int)thingDef.Type].Add(thingDef.Name, thingDef);
								// Counts registered definitions only, not disabled ones or ones
								// lost to a failed file.
								num++;
							}
						}
					}
				}
				catch (Exception ex)
				{
					KLog.Err("Load ThingDef Error:" + files[i] + "\n" + ex.ToString(), new object[0]);
				}
			}
            WoodDef = GetDef(g_emThingType.Item, "Item_Wood");

			KLog.Log(KLogLevel.Important, "Load ThingDefs Count:" + num, new object[0]);
			this.m_cSpecialNames = new SpecialNamesDatas();
			this.m_cSpecialNames.Init();
			this.m_cArtItems = new ArtItemDatas();
			this.m_cArtItems.Init();
			// The steps below only read definitions already loaded above. The two label maps
			// resolve each definition through GetDef, which merges parent data the first time a
			// definition is asked for.
			this.LoadPhysicalLables();
			this.InitItemLableMap();
			this.InitClothesColor();
			this.InitClothesMod();
			this.InitItemProduce();
		}

        /// <summary>
        /// Fills mapClothesColors from ClothesColor.txt, starting at table row 3. Each row gives
        /// twelve keys, ID plus "_M0".."_M5" and "_F0".."_F5". Each value is a pair of colours
        /// parsed from a "first|second" cell; an empty cell maps to the shared defcolor array.
        /// </summary>
        private void InitClothesColor()
        {
            mapClothesColors.Clear();

            string filename = GFileUtil.LocateFile("Settings/Display/ClothesColor.txt");
            string setdoc = GFileUtil.ReadTXT(filename.Replace("\\", "/"), true);
            KTabObject tabobj = KTabReader.OpenString(setdoc, Encoding.UTF8);

            // The loop goes up to and including tabobj.Row, so the last row index is treated as a
            // data row.
            for (int i = 3; i <= tabobj.Row; i++)
            {
                for (int k = 0; k <= 5; k++)
                {
                    string clothid = tabobj.GetValue<string>(i, "ID", null);
                    // Example: ID "7" with k = 2 gives the key "7_M2", which is the key
                    // GetClothesColor builds for id 7, a non-female sex and mod 2.
                    string key = clothid + "_M" + k;

                    string ss = tabobj.GetValue<string>(i, "M" + k, null);

                    if (string.IsNullOrEmpty(ss))
                    {
                        mapClothesColors[key] = defcolor;
                    }
                    else
                    {
                        UnityEngine.Color[] colors = new UnityEngine.Color[2];
                        // Only the first two parts are used. A filled cell with no '|' makes
                        // single[1] go out of range, and nothing in this method catches that.
                        var single = ss.Split('|');
                        for (int j = 0; j < 2; j++)
                        {
                            colors[j] = GameUlt.HtmlString2Color(single[j]);
                        }

                        mapClothesColors[key] = colors;
                    }

                    // The female half of the row is handled exactly like the male half, with the
                    // "F" columns and the "_F" key suffix.
                    key = clothid + "_F" + k;
                    ss = tabobj.GetValue<string>(i, "F" + k, null);
                    if (string.IsNullOrEmpty(ss))
                    {
                        mapClothesColors[key] = defcolor;
                    }
                    else
                    {
                        UnityEngine.Color[] colors = new UnityEngine.Color[2];
                        var single = ss.Split('|');
                        for (int j = 0; j < 2; j++)
                        {
                            colors[j] = GameUlt.HtmlString2Color(single[j]);
                        }

                        mapClothesColors[key] = colors;
                    }
                }
            }
        }

        /// <summary>
        /// Binds one thing to a number key. Every thing that was bound to that key has its HotKey
        /// set to -1, and the key's list is replaced by a new list holding only t's ID. IDs that no
        /// longer resolve are skipped.
        /// </summary>
        public void SetHotKey(Thing t, int key)
        {
            //清空覆盖的
            if (HotKeyEx.ContainsKey(key))
            {
                var l = HotKeyEx[key];
                foreach (var id in HotKeyEx[key])
                {
                    var t2 = this.FindThingByID(id);
                    if (t2 != null)
                    {
                        t2.HotKey = -1;
                    }
                }
            }

            // A new list is stored rather than the old one being cleared, so any caller that still
            // holds the old list keeps its contents.
            HotKeyEx[key] = new List<int> { t.ID };
            t.HotKey = key;
        }

        /// <summary>
        /// Same as the single version, but binds a whole group. Null entries are skipped, so an
        /// all-null or empty input leaves the key bound to an empty list, and Jump2HotKey then does
        /// nothing for it.
        /// </summary>
        public void SetHotKey(List<Thing> ts, int key)
        {
            //清空覆盖的
            if (HotKeyEx.ContainsKey(key))
            {
                var l = HotKeyEx[key];
                foreach (var id in l)
                {
                    var t2 = this.FindThingByID(id);
                    if (t2 != null)
                    {
                        t2.HotKey = -1;
                    }
                }
            }

            HotKeyEx[key] = new List<int>();
            foreach (var t in ts)
            {
                if (t != null)
                {
                    HotKeyEx[key].Add(t.ID);
                    t.HotKey = key;
                }
            }
        }

        /// <summary>
        /// A key with one live, visible thing selects that thing. If it was already selected, the
        /// camera also moves to it, so a second press centres the view. A key with several things
        /// selects the visible ones as an NPC group.
        /// </summary>
        public void Jump2HotKey(int key)
        {
            if (HotKeyEx.ContainsKey(key))
            {
                var l = HotKeyEx[key];
                if (l.Count == 0) return;
                if (l.Count == 1)
                {
                    var t = this.FindThingByID(l[0]);
                    if (t != null && !t.IsHide)
                    {
                        if (t.IsSelected)
                        {
                            MapCamera.Instance.LookKey(t.Key);
                        }
                        ObnoVo.UILogicMode_Select.Instance.SelectThing(t);
                    }
                    return;
                }

                // Missing or hidden things are left out, so the group passed to SelectNpcs may be
                // smaller than the saved list, or empty.
                List<Thing> ts = new List<Thing>();
                foreach (var id in l)
                {
                    var t = this.FindThingByID(id);
                    if (t != null && !t.IsHide)
                    {
                        ts.Add(t);
                    }
                }

                UILogicMode_Select.Instance.SelectNpcs(ts);
            }
        }
        //各种颜色
        private Dictionary<string, UnityEngine.Color[]> mapClothesColors = new Dictionary<string, UnityEngine.Color[]>();
        /// <summary>
        /// Both entries are white. This one array is returned for every missing key and stored for
        /// every empty table cell, so all of those callers share the same instance.
        /// </summary>
        private UnityEngine.Color[] defcolor = new UnityEngine.Color[] { UnityEngine.Color.white, UnityEngine.Color.white };
        /// <summary>
        /// Looks up the key that InitClothesColor built. Any sex other than Female uses the "_M"
        /// columns. Example: id 4, Female, mod 1 gives "4_F1". A mod outside 0..5, or an id not in
        /// the table, returns defcolor.
        /// </summary>
        public UnityEngine.Color[] GetClothesColor(int id, g_emNpcSex sex, int mod)
        {
            string key = id + (sex == g_emNpcSex.Female ? "_F" : "_M") + mod;

            UnityEngine.Color[] r = null;

            if (!mapClothesColors.TryGetValue(key, out r))
            {
                return defcolor;
            }
            return r;
        }

        //衣服有那个类型
        private Dictionary<int, int[]> mapClothesMod = new Dictionary<int, int[]>();
        /// <summary>
        /// Maps clothes ID to a pair [MMod, FMod] from ClothesMod.txt, starting at row 3. Rows
        /// whose ID is zero, negative or unreadable (defaulting to 0) are skipped, and an empty mod
        /// cell becomes 0.
        /// </summary>
        private void InitClothesMod()
        {
            mapClothesMod.Clear();

            string filename = GFileUtil.LocateFile("Settings/Display/ClothesMod.txt");
            string setdoc = GFileUtil.ReadTXT(filename.Replace("\\", "/"), true);
            KTabObject tabobj = KTabReader.OpenString(setdoc, Encoding.UTF8);

            for (int i = 3; i <= tabobj.Row; i++)
            {
                int j = tabobj.GetValue<int>(i, "ID", 0);
                if (j <= 0) continue;

                mapClothesMod[j] = new int[] { tabobj.GetValue<int>(i, "MMod", 0), tabobj.GetValue<int>(i, "FMod", 0) };
            }
        }

        /// <summary>
        /// Builds a name as prefix + middle + suffix. Each part is one comma-separated entry taken
        /// from a table cell, and for the suffix from the item definition's FabaoSuffix.
        /// </summary>
        public string RandomFabaoName(ItemThing item, g_emPrestigeRank? rank = null)
        {
            if (FabaoPrefix == null)
            {
                this.FabaoPrefix = KTabReader.Open("Settings/Display/FabaoName/Prefix.txt", Encoding.UTF8);
            }

            // Prefix row 1 is the default. An item with an element kind uses row ElementKind + 1
            // with an 80% chance, so elemental items still sometimes get a generic prefix.
            int i = 1;
            if (item.ElementKind != g_emElementKind.None && World.RandomRate(0.8f))
            {
                i = (int)item.ElementKind + 1;
            }

            string[] s3 = this.FabaoPrefix.GetValue<string>(i, 1, null).Split(',');
            // The index starts at 1, so the first comma-separated entry of the cell is never
            // chosen as a prefix.
            string p = s3[World.RandomRange(1, s3.Length)];

            //mid
            if (FabaoMid == null)
            {
                this.FabaoMid = KTabReader.Open("Settings/Display/FabaoName/Mid.txt", Encoding.UTF8);
            }

            // The middle row is random unless a rank is given. With a rank, None forces row 1,
            // ranks at or above Illustrious force row 2, ranks at or below Notorious force row 3
            // (by the enum's ordering), and any rank in between keeps the random row.
            i = World.RandomRange(1, 4);
            //提高好随机到神器的机会，避免纯蜡
            if (rank != null)
            {
                if (rank == g_emPrestigeRank.None)
                {
                    i = 1;
                }
                else if (rank >= g_emPrestigeRank.Illustrious)
                {
                    i = 2;
                }
                else if (rank <= g_emPrestigeRank.Notorious)
                {
                    i = 3;
                }
             }

            s3 = this.FabaoMid.GetValue<string>(i, 1, null).Split(',');
            string m = s3[World.RandomRange(1, s3.Length)];

            // If the middle part equals the prefix it is dropped, so the name does not repeat the
            // same word.
            if (m == p)
            {
                m = string.Empty;
            }

            //后缀
            s3 = item.def.Item.FabaoSuffix.Split(',');
            // The suffix index starts at 0, so every suffix entry can be chosen, unlike the prefix
            // and middle entries.
            string h = s3[World.RandomRange(0, s3.Length)];

            return p + m + h;
        }

        /// <summary>
        /// Returns the male model index for Male and the female index for any other sex. Returns 0
        /// for ids missing from ClothesMod.txt.
        /// </summary>
        public int GetClothesModIndex(int id, g_emNpcSex sex)
        {
            int[] r = null;
            if (!mapClothesMod.TryGetValue(id, out r))
            {
                return 0;
            }

            return r[(int)sex == (int)g_emNpcSex.Male ? 0 : 1];
        }

        //所有物品的来源建筑物
        private Dictionary<g_emItemLable, List<string>> ProduceFrom = new Dictionary<g_emItemLable, List<string>>();
        /// <summary>
        /// Builds the reverse index from item label to the buildings that produce it. It skips
        /// buildings with no Produces and definitions whose names end in "Base", and it adds each
        /// building's ThingName at most once per label.
        /// </summary>
        private void InitItemProduce()
        {
            ProduceFrom.Clear();

            Dictionary<string, ThingDef> defs = m_mapThingDefs[(int)g_emThingType.Building];
            foreach (var def in defs)
            {
                // Goes through GetDef rather than using def.Value, so Produces and the other
                // fields come from the merged definition, including anything inherited from a
                // parent.
                var bdef = GetDef(g_emThingType.Building, def.Key);

                if (bdef.Building.Produces == null || bdef.Building.Produces.Count == 0 || bdef.Name.EndsWith("Base"))
                {
                    continue;
                }
                foreach (var d in bdef.Building.Produces)
                {
                    var itemdef = GetDef(g_emThingType.Item, d.ThingDef);

                    var name = itemdef.Item.Lable;

                    List<string> bs = null;
                    if (!ProduceFrom.TryGetValue(name, out bs))
                    {
                        bs = new List<string>();
                        ProduceFrom[name] = bs;
                    }
                    if (!bs.Contains(bdef.ThingName))
                    {
                        bs.Add(bdef.ThingName);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the internal list itself, or null when no building produces that label, so
        /// callers must check for null and must not change the list.
        /// </summary>
        public List<string> GetItemFrom(g_emItemLable name)
        {
            List<string> bs = null;
            ProduceFrom.TryGetValue(name, out bs);
            return bs;
        }

        //按例子分类的物体类型，用于随机
        //搜寻物或者普通物品
        private Dictionary<g_emItemLable, List<string>> mapLable2ItemName = new Dictionary<g_emItemLable, List<string>>();
        //可做原料的
        private Dictionary<g_emItemLable, List<string>> mapLable2StuffItemName = new Dictionary<g_emItemLable, List<string>>();
        /// <summary>
        /// Builds two label indexes over the registered item definitions. The general one holds
        /// randomisable, non-"Base" items, leaving out equipment that has no BeMade. The material
        /// one holds those with BeMaterial. Each name appears at most once per label.
        /// </summary>
        private void InitItemLableMap()
        {
            this.mapLable2StuffItemName.Clear();
            this.mapLable2ItemName.Clear();
            Dictionary<string, ThingDef> dictionary = this.m_mapThingDefs[2];
            foreach (KeyValuePair<string, ThingDef> keyValuePair in dictionary)
            {
                ThingDef def = GetDef(g_emThingType.Item, keyValuePair.Key);
                // A definition with no Item section is logged and skipped, so it appears in
                // neither index.
                if (def.Item == null)
                {
					KLog.Err("def.Item == null " + keyValuePair.Key, new object[0]);
                }
                else
                {
                    // Items with NotRandom above zero are left out of both indexes, so the
                    // Random*Defname methods never return them.
                    if (def.Item.NotRandom <= 0)
                    {
                        if (def.Item != null && !def.Name.EndsWith("Base"))
                        {
                            // Equipment is listed only if it has a BeMade recipe. Other kinds are
                            // always listed.
                            if (def.Item.Kind != g_emItemKind.Equipment || def.Item.BeMade != null)
                            {
                                List<string> list = null;
                                if (!this.mapLable2ItemName.TryGetValue(def.Item.Lable, out list))
                                {
                                    list = new List<string>();
                                    this.mapLable2ItemName[def.Item.Lable] = list;
                                }
                                if (!list.Contains(def.Name))
                                {
                                    list.Add(def.Name);
                                }
                            }
                            if (def.Item.BeMaterial != null)
                            {
                                List<string> list2 = null;
                                if (!this.mapLable2StuffItemName.TryGetValue(def.Item.Lable, out list2))
                                {
                                    list2 = new List<string>();
                                    this.mapLable2StuffItemName[def.Item.Lable] = list2;
                                }
                                if (!list2.Contains(def.Name))
                                {
                                    list2.Add(def.Name);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Physical label definitions by Name, filled by LoadPhysicalLables and read through
        /// GetPhysicalLable.
        /// </summary>
        private Dictionary<string, PhysicalLableDef> mapPhysicalLables = new Dictionary<string, PhysicalLableDef>();
        /// <summary>
        /// The whole file loads under one try. A repeated Name makes Add throw, which stops the
        /// loop, so entries after it are missing while entries before it stay.
        /// </summary>
        private void LoadPhysicalLables()
        {
            this.mapPhysicalLables.Clear();
            try
            {
                string xmlDefs = GFileUtil.ReadTXT(GFileUtil.LocateFile("Settings/World/ItemPhysicalLable.xml"), true);
                if (xmlDefs.Length != 0)
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(PhysicalLableDefs));
                    PhysicalLableDefs physicalLableDefs = (PhysicalLableDefs)xmlSerializer.Deserialize(new StringReader(xmlDefs));
                    foreach (PhysicalLableDef physicalLableDef in physicalLableDefs.Lables)
                    {
                        this.mapPhysicalLables.Add(physicalLableDef.Name, physicalLableDef);
                    }
                }
            }
            catch (Exception ex)
            {
                KLog.Err("LoadPhysicalLables Error！\n" + ex.ToString(), new object[0]);
            }
        }

        //随机物件
        public string RandomItemDefname(g_emItemLable lable, int minr = 0, int maxr = 12)
        {
            List<string> l = null;
            if (!this.mapLable2ItemName.TryGetValue(lable, out l))
            {
                return null;
            }

            //做label限制
            if (minr <= 0 && maxr >= 12)
            {
                return l[World.RandomRange(0, l.Count)];
            }

            List<string>.Enumerator enumerator2 = l.GetEnumerator();
            // Moving the enumerator i times makes Current the i-th element, counting from 1.
            // Example: with [A, B, C] and i = 2, it checks B, then C, then wraps to A.
            int i = World.RandomRange(1, l.Count + 1);
            for (int j = 0; j < i; j++)
            {
                enumerator2.MoveNext();
            }

            for (int j = 0; j < l.Count; j++)
            {
                ThingDef d = GetDef(g_emThingType.Item, enumerator2.Current);
                if (d.Rate <= maxr && d.Rate >= minr)
                {
                    return enumerator2.Current;
                }

                // At the end of the list the enumerator is restarted and moved onto the first
                // element, so the walk covers all l.Count entries exactly once.
                if (!enumerator2.MoveNext())
                {
                    enumerator2 = l.GetEnumerator();
                    enumerator2.MoveNext();
                }
            }

            return l[World.RandomRange(0, l.Count)];
        }

        //找一件衣服
        public string RandomClothDefname(g_emItemLable lable, g_emSeason sesson)
        {
            List<string> l = null;
            if (!this.mapLable2ItemName.TryGetValue(lable, out l))
            {
                return null;
            }

            List<string>.Enumerator enumerator2 = l.GetEnumerator();
            int i = World.RandomRange(1, l.Count + 1);
            for (int j = 0; j < i; j++)
            {
                enumerator2.MoveNext();
            }

            for (int k = 0; k < l.Count; k++)
            {
                var p = enumerator2.Current;
                ThingDef d = GetDef(g_emThingType.Item, p);
                if (sesson == g_emSeason.Summer)
                {
                    if (d.Item.Equip.TemperatureMaxAdd >= 2)
                    {
                        return p;
                    }
                }
                else if (sesson == g_emSeason.Winter)
                {
                    if (d.Item.Equip.TemperatureMinAdd <= -4)
                    {
                        return p;
                    }
                }
                else
                {
                    // Example: an item with MaxAdd 3 and MinAdd -5 fits the mild seasons, but not
                    // summer or winter.
                    if (d.Item.Equip.TemperatureMaxAdd < 4 && d.Item.Equip.TemperatureMinAdd > -6)
                    {
                        return p;
                    }
                }

                if (!enumerator2.MoveNext())
                {
                    enumerator2 = l.GetEnumerator();
                    enumerator2.MoveNext();
                }
            }

            return null;
        }

        //获取可做的材料
        public List<ThingDef> GetBuildingAllStuff(string defname)
        {
            var re = new List<ThingDef>();
            ThingDef d = GetDef(g_emThingType.Building, defname);
            if (d.Building.BeMade.StuffCategories != null)
            {
                foreach (var p in d.Building.BeMade.StuffCategories)
                {
                    List<string> l = null;
                    if (!this.mapLable2StuffItemName.TryGetValue(p.name, out l))
                    {
                        continue;
                    }

                    foreach (var t in l)
                    {
                        re.Add(GetDef(g_emThingType.Item, t));
                    }
                }
            }

            return re;
        }

        //随机一个可做原料的，根据标签
        public string RandomStuffItemDefname(g_emItemLable lable, int minrate = 0, int maxrate = 12)
        {
            List<string> l = null;
            if (!this.mapLable2StuffItemName.TryGetValue(lable, out l))
            {
                return null;
            }

            if (maxrate >= 12 && minrate <= 0)
            {
                return l[World.RandomRange(0, l.Count)];
            }

            List<string>.Enumerator enumerator2 = l.GetEnumerator();
            int i = World.RandomRange(1, l.Count + 1);
            for (int j = 0; j < i; j++)
            {
                enumerator2.MoveNext();
            }

            for (int j = 0; j < l.Count; j++)
            {
                ThingDef d = GetDef(g_emThingType.Item, enumerator2.Current);
                if (d.Rate <= maxrate && d.Rate >= minrate)
                {
                    return enumerator2.Current;
                }

                if (!enumerator2.MoveNext())
                {
                    enumerator2 = l.GetEnumerator();
                    enumerator2.MoveNext();
                }
            }

            return l[World.RandomRange(0, l.Count)];
        }

        /// <summary>
        /// An unknown name is logged and returns null, so callers must check the result.
        /// </summary>
        public PhysicalLableDef GetPhysicalLable(string name)
        {
            PhysicalLableDef r = null;
            if (!mapPhysicalLables.TryGetValue(name, out r))
            {
                KLog.Err("GetPhysicalLable Error！ " + name, new object[0]);
            }
            return r;
        }
        //所以的单位,建筑 物体
        //死了的不用保存
        public SL_Things GetSaveData()
        {
            SL_Things sl_Things = new SL_Things();

            sl_Things.HotKeyEx = this.HotKeyEx;
            //武器ID
            sl_Things.NormalWeapons = this.mapNormalWeapon;
            List<Thing> thingList = GetThingList(g_emThingType.Item);
            if (thingList != null)
            {
                foreach (Thing thing in thingList)
                {
                    if (thing.Count > 0 && thing.IsValid)
                    {
                        sl_Things.Things.Add(thing);
                    }
                }
            }
            List<Thing> thingList2 = GetThingList(g_emThingType.Plant);
            if (thingList2 != null)
            {
                foreach (PlantThing plantThing in thingList2)
                {
                    if (plantThing.IsValid)
                    {
                        // && binds tighter than ||, so the not-in-dark test applies only to the
                        // selectable-or-glowing clause. A plant that is locked, command-locked,
                        // inside a space or named by a command is saved whole wherever it stands.
                        if ((plantThing.def.SelectAble > 0 || plantThing.GlowPlant) && !World.Instance.map.IsInDark(plantThing.Key, true) || plantThing.Lock.LockCount > 0 || plantThing.CMDLock.LockCount > 0 || plantThing.m_SpaceID != 0 || CommandMgr.Instance.ThingHaveCommand(plantThing))
                        {
                            sl_Things.Things.Add(plantThing);
                        }
                        else if (!plantThing.IsHide)
                        {
                            // All other valid plants are saved only as a position listed under
                            // their definition name. Visible ones go to SmallPlants and hidden
                            // ones to SmallHides, and AfterLoad rebuilds them with fresh growth
                            // values.
                            List<int> l;
                            if (!sl_Things.SmallPlants.TryGetValue(plantThing.def.Name, out l))
                            {
                                sl_Things.SmallPlants[plantThing.def.Name] = new List<int>();
                            }
                            sl_Things.SmallPlants[plantThing.def.Name].Add((int)plantThing.Key);
                        }
                        else
                        {
                            List<int> l;
                            if (!sl_Things.SmallHides.TryGetValue(plantThing.def.Name, out l))
                            {
                                sl_Things.SmallHides[plantThing.def.Name] = new List<int>();
                            }
                            sl_Things.SmallHides[plantThing.def.Name].Add((int)plantThing.Key);
                        }
                    }
                }
            }
            List<Thing> thingList4 = GetThingList(g_emThingType.Space);
            if (thingList4 != null)
            {
                sl_Things.Things.AddRange(thingList4);
            }
            List<Thing> thingList5 = GetThingList(g_emThingType.Building);
            if (thingList5 != null)
            {
                foreach (BuildingThing buildingThing in thingList5)
                {
                    if (buildingThing.AtG || buildingThing.BuildingState == g_emBuildingState.Finish)
                    {
                        sl_Things.Things.Add(buildingThing);
                    }
                }
            }
            List<Thing> thingList6 = GetThingList(g_emThingType.CMD);
            if (thingList6 != null)
            {
                sl_Things.Things.AddRange(thingList6);
            }

            foreach (Npc npc in NpcList)
            {
                sl_Things.Things.Add(npc);
            }
            sl_Things.MID = mid;
            return sl_Things;
        }

        /// <summary>
        /// Loaded things are added with their saved IDs, because AddThing only assigns an ID when
        /// it is 0. mid is restored afterwards, so later things get new IDs. Building_Tower entries
        /// are dropped when the save's LoadVersion is at or below the threshold.
        /// </summary>
        public void LoadSaveData(SL_Things tdata)
        {
            loaddata = tdata;
            foreach (Thing thing in tdata.Things)
            {
                if (GameWatch.Instance.LoadVersion <= 0.9448f && thing.def.Name == "Building_Tower")
                {
                    continue;
                }
                AddThing(thing);
            }
            // A save without hotkeys gets an empty map, which AfterLoad and SetHotKey can then
            // use.
            this.HotKeyEx = tdata.HotKeyEx;
            if (this.HotKeyEx == null)
            {
                this.HotKeyEx = new Dictionary<int, List<int>>();
            }
            this.mapNormalWeapon = tdata.NormalWeapons;
            this.mid = tdata.MID;
        }

        /// <summary>
        /// Runs after LoadSaveData. It first cuts any item stack above MaxStack down to the larger
        /// of MaxStack and its lock count, then reissues its Carry command. It then calls AfterLoad
        /// on each thing that passes the filter, rebuilds the compact plants, and puts HotKey
        /// values back on things.
        /// </summary>
        public void AfterLoad()
        {
            foreach (KeyValuePair<int, List<Thing>> keyValuePair in m_mapThings)
            {
                foreach (Thing thing in keyValuePair.Value)
                {
                    if (thing.ThingType == g_emThingType.Item && thing.Count > thing.def.MaxStack)
                    {
                        // Example: MaxStack 50, Count 80 and LockCount 60 give 60, so the locked
                        // amount is kept.
                        int newcount = Mathf.Max(thing.def.MaxStack, thing.Lock.LockCount);
                        try
                        {
                            thing.ChangeCount(newcount, false);

                            thing.RemoveCommand("Carry", false);
                            thing.AddCommandIfNotExist("Carry");
                        }
                        catch (Exception)
                        {
                            //不明白什么原因导致找不到
                        }
                    }

                    // Items, NPCs and finished buildings always get AfterLoad. Other things get it
                    // only when they are valid, placed (Key not 0) and AtG.
                    if ((thing.IsValid && thing.Key != 0 && thing.AtG) || (thing.ThingType == g_emThingType.Building && (thing as BuildingThing).BuildingState == g_emBuildingState.Finish) || thing.ThingType == g_emThingType.Npc || thing.ThingType == g_emThingType.Item)
                    {
						thing.AfterLoad();
                    }
                }
            }

            Map map = World.Instance.map;
            foreach (KeyValuePair<string, List<int>> keyValuePair2 in this.loaddata.SmallPlants)
            {
                string defname = keyValuePair2.Key;
                foreach (int key in keyValuePair2.Value)
                {
                    int key2 = key;
                    // Compact plants are recreated at their saved positions. These additions come
                    // after the loop over m_mapThings has finished, so they do not change the
                    // collection being enumerated.
                    PlantThing plantThing = Instance.AddPlantThing(key, defname, map);
                    float fertility = map.GetFertility(key2);
                    float ling = map.GetLing(key2);
                    // With Ling at zero or above, the cap 100 + ling / 5 is at least 100, so the
                    // random draw between 10 × fertility and 100 decides. Example: fertility 0.5
                    // gives a value in 5..100.
                    plantThing.GrowProgress = Mathf.Min(100f + ling / 5f, UnityEngine.Random.Range(10f * fertility, 100f));
                    // Only an exact 100 from the draw marks the plant as partly harvestable, with
                    // HarvestProgress between 50 and 100.
                    if (plantThing.GrowProgress == 100f)
                    {
                        plantThing.HarvestProgress = UnityEngine.Random.Range(50f, 100f);
                    }
                    // Harvestable plants get a further chance to be fully ready. Example:
                    // GrowProgress 60 draws in 60..200, and values above 100 make up 100/140,
                    // about 71% of that range.
                    if (plantThing.def.Harvest.HarvestItems != null && plantThing.def.Harvest.HarvestItems.Count > 0 && UnityEngine.Random.Range(plantThing.GrowProgress, 200f) > 100f)
                    {
                        plantThing.GrowProgress = 100f;
                        plantThing.HarvestProgress = 100f;
                    }
                    // Glowing is rolled only for plants with a glow texture standing on a grid
                    // that is not walkable: 5% for high plants, and 10% for low plants on
                    // LingSoil. A glowing plant gets AddLing(100).
                    if (!string.IsNullOrEmpty(plantThing.def.Plant.GlowTexPath) && !map.CheckGridWalkAble(key2, true))
                    {
                        if (plantThing.def.Plant.Kind == g_emPlantKind.HighPlant && World.RandomRate(0.05f))
                        {
                            plantThing.GlowPlant = true;
                            plantThing.AddLing(100);
                        }
                        
                        if (plantThing.def.Plant.Kind == g_emPlantKind.LowPlant )
                        {
                            if (map.Terrain.GetTerrain(key2).Name == "LingSoil" && World.RandomRate(0.1f))
                            {
                                plantThing.GlowPlant = true;
                                plantThing.AddLing(100);
                            }
                        }
                    }
                    plantThing.AfterLoad();
                }
            }
            if (this.loaddata.SmallHides != null)
            {
                foreach (KeyValuePair<string, List<int>> keyValuePair3 in this.loaddata.SmallHides)
                {
                    string defname = keyValuePair3.Key;
                    foreach (int key in keyValuePair3.Value)
                    {
                        int key3 = key;
                        PlantThing plantThing2 = Instance.AddPlantThing(key3, defname, map);
                        // Hidden compact plants are recreated and then hidden again through
                        // WitherHide.
                        plantThing2.WitherHide();
                    }
                }
            }
            foreach (KeyValuePair<int, List<int>> keyValuePair4 in this.HotKeyEx)
            {
                foreach (int num2 in keyValuePair4.Value)
                {
                    Thing thing3 = this.FindThingByID(num2);
                    if (thing3 != null)
                    {
                        thing3.HotKey = keyValuePair4.Key;
                    }
                }
            }
            // Releasing the save here means a second AfterLoad call would fail on loaddata.
            this.loaddata = null;
        }

        /// <summary>
        /// Starts at 1, so every assigned ID is positive; FindThingByID treats 0 and below as
        /// "none".
        /// </summary>
        private int mid = 1;


        //基础物品和特殊物品映射表
        private Dictionary<string, int> mapNormalWeapon = new Dictionary<string, int>();

        /// <summary>
        /// Keeps one shared, unplaced item (key 0) for each definition name. It is created the
        /// first time it is asked for, marked IsNormalWeapon, and found again by ID after that,
        /// including after a load, since the map is saved.
        /// </summary>
        public ItemThing GetNormalWeapon(string name)
        {
            int r = 0;
            if (!mapNormalWeapon.TryGetValue(name, out r))
            {
                var t = AddItemThing(0, name, World.Instance.map);
                r = t.ID;
                t.IsNormalWeapon = true;
                mapNormalWeapon[name] = r;
            }
            // Goes through the ID map, so this returns null if the cached thing has since been
            // removed from the registry.
            return FindThingByID(r) as ItemThing;
        }

        public string GetSpecialRandomName(ThingDef item, ThingDef stuff)
        {
            // A missing material is passed as the name "None".
            return this.m_cSpecialNames.GetRandomName(item.Name, (stuff != null) ? stuff.Name : "None");
        }

        public ArtItemDef.ArtItemData RandomArtData(string name)
        {
            return this.m_cArtItems.RandomData(name);
        }
        public ArtItemDef.ArtItemData GetArtData(string name, int index)
        {
            return this.m_cArtItems.GetData(name, index);
        }
        public string GetSpecialNameDesc(string name)
        {
            return this.m_cSpecialNames.GetDesc(name);
        }


        //全物体相关
        //物品，建筑物，Pawn 所有的Thing都在这里
        private Dictionary<int, List<Thing>> m_mapThings = new Dictionary<int, List<Thing>>();
        //Things索引
        public Dictionary<int, Thing> m_mapThingbyID = new Dictionary<int, Thing>();

        //热键映射
        private Dictionary<int, List<int>> HotKeyEx = new Dictionary<int, List<int>>();

        /// <summary>
        /// step中添加时，推迟到下一帧添加
        /// </summary>
        private List<Thing> delayList = new List<Thing>();

        /// <summary>
        /// IDs of 0 or below return null without a lookup, as do IDs that are not registered.
        /// </summary>
        public Thing FindThingByID(int id)
        {
            if (id <= 0) return null;
            Thing r = null;
            this.m_mapThingbyID.TryGetValue(id, out r);
            return r;
        }

        //没有npc类型
        private List<Thing> m_lisThingsWithoutNpc = new List<Thing>();

        public List<ObnoVo.Npc> NpcList = new List<Npc>();

        /// <summary>
        /// An empty name returns null; an unknown one fails the assert. The first lookup of a
        /// definition resolves its Parent recursively, or uses ThingDef._Base when it has none,
        /// merges the two through InheritClass, and marks the result _Init.
        /// </summary>
        public ThingDef GetDef(g_emThingType type, string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            GException.G_Assert(this.m_mapThingDefs.ContainsKey((int)type) && this.m_mapThingDefs[(int)type].ContainsKey(name), name);
            ThingDef def = this.m_mapThingDefs[(int)type][name];
            //include parent
            if (!def._Init)
            {
                ThingDef parent = ThingDef._Base;
                if (!string.IsNullOrEmpty(def.Parent))
                {
                    parent = GetDef(type, def.Parent);
                }

                def = GameUlt.InheritClass<ThingDef>(def, parent);
                def._Init = true;

                // After the merge, an item left with label None is given the Other label, so it is
                // filed under Other in the label indexes.
                if (def.Item != null && def.Item.Lable == g_emItemLable.None)
                {
                    def.Item.Lable = g_emItemLable.Other;
                }

                if (def.NoElementKind > 0)
                {
                    def.ElementKind = g_emElementKind.None;
                }
            }
            return def;
        }


        /// <summary>
        /// Only Wisdom-race NPCs are equipped. The rich-label data gives a range for the RandomItem
        /// rolls (entries 0 and 1), the material (entry 2) and the quality (entry 3). Clothes go to
        /// every female and to others 80% of the time, and trousers always. The extras are skipped
        /// when justneed is set.
        /// </summary>
        public void EquptNpc(Npc npc, int glevel, g_emNpcRichLable lable, bool justneed = false, bool vip = false, int morelearn = 0, float goldadd = 0)
        {
            if (npc.Race.RaceType != g_emNpcRaceType.Wisdom) return;
            float[] data = GameDefine.mapNpcMakeRichData[lable];

            int material = (int)data[2];
            int quality = (int)data[3];

            string stuff = null;
            if (npc.Reaincarnate > 0)
            {
                var data2 = NpcMgr.Instance.GetReincarnateDataByID(npc.Reaincarnate);
                if (data2 != null)
                {
                    stuff = data2.ClothesStuff;
                }
            }

            if (npc.Sex == g_emNpcSex.Female || World.RandomRate(0.8f))
            {
                npc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.Clothes, material, quality, World.RandomRange(data[0], data[1]), npc.world.Weather.GetSeason(), stuff));
            }
            npc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.Trousers, material, quality, World.RandomRange(data[0], data[1]), npc.world.Weather.GetSeason(), stuff));

            // The weapon chance is 100%, halved to 50% for rich labels at or below Lower.
            float j = 1;
            if (lable <= g_emNpcRichLable.Lower)
            {
                j = 0.5f;
            }

            if (!justneed && World.RandomRate(j))
            {
                npc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.Weapon, material, quality, World.RandomRange(data[0], data[1])));
            }

            if (!justneed && World.RandomRate(0.001f))
            {
                npc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.TreasureFabao, material, quality, World.RandomRange(data[0], data[1])));
            }


            if (!justneed && lable >= g_emNpcRichLable.Low && World.RandomRate(0.1f))
            {
                npc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.Tool, 0, 5, 0));
            }

            if (vip || (!justneed && lable >= g_emNpcRichLable.Low && World.RandomRate(0.01f)))
            {
                npc.EquipItem(ItemRandomMachine.RandomFu());
            }

            // With glevel above 0, the NPC gets a random Gong at the matching stage, some progress
            // towards the next bottleneck, extra skill trees when morelearn asks for them, gold if
            // it is at least at Qi stage, Ling, and chances at an Esoterica item, a Fu and a fight
            // Fabao.
            if (!justneed && glevel > 0)
            {
                List<string> li = PracticeMgr.Instance.GetAllGongName();
                GongDef gongdef = PracticeMgr.Instance.GetGongDef(li[World.RandomRange(0, li.Count)]);

                npc.PropertyMgr.Practice.Up2Disciple(gongdef.Name, gongdef.GetLogic2Stage(glevel));
                if (npc.PropertyMgr.Practice.NextNeck != null)
                {
                    var gstage = npc.PropertyMgr.Practice.CurStage;
                    // The bonus is the current stage's Value scaled by NextNeck.Location, and the
                    // amount added is drawn from 0 up to ten less than that.
                    float addp = gstage.Value * npc.PropertyMgr.Practice.NextNeck.Location;

                    if (addp > 0)
                    {
                        npc.PropertyMgr.Practice.AddPractice(World.RandomRange(0, addp - 10));
                    }
                }
                npc.PropertyMgr.Practice.RefushAfterBeRobBody(false);
                npc.PropertyMgr.Practice.RandomTree(true, null);

                if (morelearn > 0)
                {
                    List<string> li2 = PracticeMgr.Instance.GetAllGongName();
                    // The main Gong, and each name picked after it, is removed from the list, so
                    // the extra trees all use different Gongs.
                    li2.Remove(gongdef.Name);

                    for (int k = 0; k < morelearn; ++k)
                    {
                        string name = li2[World.RandomRange(0, li2.Count)];
                        npc.PropertyMgr.Practice.RandomTree(false, name);
                        li2.Remove(name);
                    }
                }

                if (npc.PropertyMgr.Practice.GoldLevel <= 0 && npc.PropertyMgr.Practice.GongStateLevel >= g_emGongStageLevel.Qi)
                {
                    int gold = World.RandomRange(1000, 20000);
                    // Each extra roll repeats with probability p = min(0.9, vip ? 0.8 : 0.4 +
                    // goldadd). Example: p = 0.4 gives about 1.67 rolls on average, while the 0.9
                    // cap keeps the average at 10 or fewer.
                    while (World.RandomRate(Mathf.Min(0.9f, vip ? 0.8f : 0.4f + goldadd)))
                    {
                        gold += World.RandomRange(1000, 20000);
                    }

                    npc.PropertyMgr.Practice.MakeGold(gold);
                }
                npc.AddLing(npc.MaxLing * World.RandomRange(0.75f, 1f) * (1f + GameEventMgr.Instance.GetCurDriver().ThunderAddion));
                if (vip || World.RandomRate(0.3f))
                {
                    var fabao = Instance.AddEsotericaItem(0, glevel, World.Instance.map);
                    npc.EquipItem(fabao);
                }

                if (vip || World.RandomRate(0.2f))
                {
                    npc.EquipItem(ItemRandomMachine.RandomFu());
                }

                var f = ItemRandomMachine.RandomItem(g_emItemLable.FightFabao, 1, glevel);
                if (f != null)
                {
                    npc.EquipItem(f);
                    f.AddLing(f.MaxLing);
                }
            }
        }

        /// <summary>
        /// Rolls an NPC of the race with no fixed sex, then equips it fully, neither justneed nor
        /// vip.
        /// </summary>
        public Npc CallNpc(string race, g_emNpcRichLable lable, int glevel, int morelearn = 0, float goldadd = 0)
        {
            var npc = NpcRandomMechine.RandomNpc(race, g_emNpcSex.None);
            EquptNpc(npc, glevel, lable, false, false, morelearn, goldadd);
            return npc;
        }

        /// <summary>
        /// Gives a new ID from mid only when the thing has none. During Step it only records the ID
        /// and queues the thing; Step adds it to the type list and the NPC or non-NPC list after
        /// its loops end. It keeps the same ID then.
        /// </summary>
        private void AddThing(Thing thing)
        {
            if (thing.ID == 0)
            {
                thing.ID = mid++;
            }
            if (!this.m_bIsSteping)
            {
                //List是引用类型，不用每次循环都addd
                if (!this.m_mapThings.ContainsKey((int)thing.ThingType))
                {
                    this.m_mapThings[(int)thing.ThingType] = new List<Thing>();
                }
                this.m_mapThings[(int)thing.ThingType].Add(thing);
                if (thing.ThingType != g_emThingType.Npc)
                {
                    this.m_lisThingsWithoutNpc.Add(thing);
                }
                else
                {
                    this.NpcList.Add((ObnoVo.Npc)thing);
                }
                //判断uid增
                this.m_mapThingbyID[thing.ID] = thing;
            }
            else
            {
                // Putting the ID in the map at once lets FindThingByID and Render see the new
                // thing in the same frame, even before it joins the step lists.
                this.m_mapThingbyID[thing.ID] = thing;
                this.delayList.Add(thing);
            }
        }


        /// <summary>
        /// Does not unregister anything. The thing stays in every collection until Step finds it
        /// invalid with no command referring to it.
        /// </summary>
        public void RemoveThing(Thing t, bool removecmd = false, bool npcdestroy = false)
        {
            if (t == null) return;
            
            if (removecmd)
            {
                CommandMgr.Instance.RemoveCommandByThing(t);
            }

            t.Destroy(npcdestroy);
        }

        public void CleanNpcMask(Npc npc)
        {
            foreach (var n in NpcList)
            {
                if (n.PropertyMgr.RelationData != null)
                {
                    n.PropertyMgr.RelationData.CleanNpcMask(npc);
                }
            }
        }

		/// <summary>
		/// Each factory registers the object first, so it has an ID before Init and SetPostion run.
		/// </summary>
		public SpaceThing AddSpaceThing(int key, string name, Map map)
		{
			SpaceThing spaceThing = new SpaceThing(map, g_emThingType.Space);
			this.AddThing(spaceThing);
			spaceThing.Init(this.GetDef(g_emThingType.Space, name), false);
			spaceThing.SetPostion(key, false, true);
			return spaceThing;
		}

		public SpaceThing AddCMDThing(int key, Map map)
		{
			SpaceThing spaceThing = new SpaceThing(map, g_emThingType.CMD);
			this.AddThing(spaceThing);
			// Command markers always use the CMDThing definition, whatever they are for.
			spaceThing.Init(this.GetDef(g_emThingType.CMD, "CMDThing"), false);
			spaceThing.SetPostion(key, false, true);
			return spaceThing;
		}

		public BuildingThing AddBuildingThing(int key, string name, Map map, string stuff = null, g_emThingDir dir = g_emThingDir.Down, g_emFightCamp camp = g_emFightCamp.None, BuildingThing move = null)
		{
			BuildingThing buildingThing = new BuildingThing(map, stuff, dir);
			this.AddThing(buildingThing);
			buildingThing.Init(this.GetDef(g_emThingType.Building, name), false);
			buildingThing.SetCamp(camp);
			// A building created to take the place of another (move) is linked through
			// WaitMoveHere before it is placed.
			if (move != null)
			{
				buildingThing.WaitMoveHere(move);
			}
			buildingThing.SetPostion(key, false, true);
			return buildingThing;
		}

		public Npc AddNpc(string race, int key, Map map, g_emFightCamp camp)
		{
			ObnoVo.RaceDef raceData = NpcMgr.Instance.GetRaceDef(race);
			// The NPC definition comes from the race's Template. The NPC is registered without a
			// map; NpcMgr.AddNpc then places it and gives it the camp.
			Npc npc = ThingMgr.Instance.AddEmptyNpcThing(raceData.Template);
			npc.InitNpc(raceData, true, false, false, g_emNpcSex.None);
			npc.PropertyMgr.RandomAgeSexAndName(g_emNpcSex.None, true);
			return NpcMgr.Instance.AddNpc(npc, key, map, camp);
		}
		/// <summary>
		/// Does not register anything; it only places an already registered NPC, and a key of 0
		/// leaves it unplaced.
		/// </summary>
		public Npc AddNpcThing(Npc npc, int key, Map map)
		{
			if (key != 0)
			{
				npc.SetPostion(key, false, true);
			}
			return npc;
		}

		public Npc AddEmptyNpcThing(string name)
		{
			Npc npc = new Npc((Map)null);
			this.AddThing(npc);
			npc.Init(this.GetDef(g_emThingType.Npc, name), false);
			return npc;
		}

		/// <summary>
		/// With a source item and rate 0, the item's Rate is used. Example: rate 3 gives MaxHp 6000
		/// + 600 × 9 = 11400 and a MoveSpeed change of 12, and the NPC is then given full health.
		/// </summary>
		public Npc AddPuppet(int rate, int key, ObnoVo.ItemThing oitem = null)
		{
			ObnoVo.Npc r;
			r = ThingMgr.Instance.AddNpc("Puppet", 0, World.Instance.map, ObnoVo.Fight.g_emFightCamp.Player);

			if(oitem != null)
			{
				r.InheritDataFromMade((oitem.StuffDef != null)? oitem.StuffDef : oitem.def, 1, 0, null, 0);
                if (rate == 0)
                    rate = oitem.Rate;
			}

			r.Rate = rate;
			r.PropertyMgr.SetPropertyOverwrite("MaxHp", 6000 + (600 * rate * rate));
			r.PropertyMgr.ModifierProperty("MoveSpeed", 6 + rate * 2, 0f, 0f, 0f);
			r.SetLight(false, null);
			r.RestHp();
			r.SetPostion(key, false, true);

			return r;
		}

		/// <summary>
		/// A key of 0 creates the item without placing it; GetNormalWeapon and the Fabao and
		/// Esoterica factories rely on that.
		/// </summary>
		public ItemThing AddItemThing(int key, string name, Map map, int count = 1, bool needclick = false)
		{
			ItemThing itemThing = new ItemThing(map, count);
			if (needclick)
			{
				itemThing.NeedClick = needclick;
			}
			this.AddThing(itemThing);
			itemThing.Init(this.GetDef(g_emThingType.Item, name), false);
			if (key != 0)
			{
				itemThing.SetPostion(key, false, true);
			}
			return itemThing;
		}
        public void AddDust(int key)
        {
            // Looks for a walkable grid within 2 of the key and adds a NeedClean command only when
            // one is found (key above 0).
            key = World.Instance.map.GetWalkableAround(key, 2);
            if(key > 0)
                CommandMgr.Instance.AddSingleCMD("NeedClean", key);
        }

		public ItemThing AddFaBao(ObnoVo.ItemThing oitem, g_emItemLable kind, float lingfix = 1f, float Qualityadd = 0, float godrate = 1f)
		{
			// Every kind other than FightFabao uses the TreasureFabao definition. The new item is
			// unplaced, on the source item's map.
			string name = "TreasureFabao";
			if (kind == g_emItemLable.FightFabao)
			{
				name = "FightFaBao";
			}
			ItemThing itemThing = this.AddItemThing(0, name, oitem.map, 1, false);
			itemThing.InitFabao(oitem, kind, lingfix, Qualityadd, godrate);
			return itemThing;
		}

		public ItemThing AddEsotericaItem(int key, int glevel, Map map)
		{
			ItemThing t1 = this.AddItemThing(key, "Item_Esoterica", map, 1, false);
			EsotericaData v = EsotericaMgr.Instance.RandomEsoterica(glevel,ObnoVo.g_emEsotericaType.None);
			t1.InitEsoterica(v);
			return t1;
		}

		public ItemThing AddEsotericaItemById(int key, string id, Map map)
		{
			ItemThing itemThing = this.AddItemThing(key, "Item_Esoterica", map, 1, false);
			EsotericaData esoterica = EsotericaMgr.Instance.GetEsoterica(id);
			// An unknown id removes the item that was just created and returns null. The removed
			// item stays registered until Step drops it.
			if (esoterica == null)
			{
				this.RemoveThing(itemThing, false, false);
				return null;
			}
			itemThing.InitEsoterica(esoterica);
			return itemThing;
		}

		public ItemThing AddSysEsotericaItem(int key, string id, Map map)
		{
			ItemThing itemThing = this.AddItemThing(key, "Item_Esoterica", map, 1, false);
			EsotericaData sysEsoterica = EsotericaMgr.Instance.GetSysEsoterica(id);
			if (sysEsoterica == null)
			{
				this.RemoveThing(itemThing, false, false);
				return null;
			}
			itemThing.InitEsoterica(sysEsoterica);
			return itemThing;
		}

		public PlantThing AddPlantThing(int key, string name, Map map)
		{
			PlantThing plantThing = new PlantThing(map);
			this.AddThing(plantThing);
			plantThing.Init(this.GetDef(g_emThingType.Plant, name), false);
			// Only a key above zero places the plant.
			if (key > 0)
			{
				plantThing.SetPostion(key, false, true);
			}
			return plantThing;
		}

		/// <summary>
		/// Returns the internal list, or null for a type with nothing registered yet, so callers
		/// must check for null.
		/// </summary>
		public List<Thing> GetThingList(g_emThingType type)
		{
			List<Thing> result = null;
			this.m_mapThings.TryGetValue((int)type, out result);
			return result;
		}
		/// <summary>
		/// Things found invalid during a step are gathered here and removed only after both update
		/// loops finish.
		/// </summary>
		private List<Thing> lisRemove = new List<Thing>();

		private float m_fUpdateTime;

		/// <summary>
		/// Time covered by the last full pass over non-NPC things. Each thing's Step gets this
		/// value instead of the frame's dt, since it is visited once per pass.
		/// </summary>
		private float m_fLastUpdateTime = 0.2f;
		private int lastindex = -1;

		private bool frist = true;
		/// <summary>
		/// Each call steps up to 100 / timeScale non-NPC things, round-robin from where the last
		/// call stopped. Example: at timeScale 2 about 50 per frame, at 0.5 about 200. Reaching the
		/// end of the list closes a pass and records how long it took.
		/// </summary>
		public override void Step(float dt)
		{
			m_bIsSteping = true;

			this.m_fUpdateTime += dt;
			for (int i = 0; i < 100f / Time.timeScale; i++)
			{
				this.lastindex++;
				if (this.lastindex >= this.m_lisThingsWithoutNpc.Count)
				{
					this.m_fLastUpdateTime = this.m_fUpdateTime;
					this.m_fUpdateTime = 0;
					this.lastindex = -1;

                    //不能在构造函数中做一些影响世界的调用
                    if (frist)
                    {
                        // AreaMgr.AfterLoad2 runs once, at the end of the first full pass rather
                        // than during construction or load.
                        AreaMgr.Instance.AfterLoad2();
                        frist = false;
                    }

					break;
				}
				else
				{
					Thing thing = this.m_lisThingsWithoutNpc[this.lastindex];
					if (thing.IsValid)
					{
						// In TeachMode plants are not stepped; all other things are.
						if (!GameMain.Instance.TeachMode || thing.ThingType != g_emThingType.Plant)
						{
							thing.Step(this.m_fLastUpdateTime);
						}
					}
					else if (!CommandMgr.Instance.ThingHaveCommand(thing))
					{
						this.lisRemove.Add(thing);
						// Objects marked for removal do not use up this frame's budget.
						i--;
					}
				}
			}

			// NPC jobs are spread over frames by NpcJobStep, but every valid NPC that is AtG gets
			// Step(dt) every frame.
			NpcJobStep(dt);
			for (int j = 0; j < NpcList.Count; j++)
			{
                
                ObnoVo.Npc npc = NpcList[j];
				if (npc.IsValid)
				{
					if (npc.AtG)
					{
						npc.Step(dt);
					}
				}
                else if (!CommandMgr.Instance.ThingHaveCommand(npc))
				{
					this.lisRemove.Add(npc);
				}
			}
           
			// Removal runs after both loops, so indices into the lists never shift while they are
			// being walked.
			for (int k = 0; k < this.lisRemove.Count; k++)
			{
				Thing thing2 = this.lisRemove[k];
				this.m_mapThings[(int)thing2.ThingType].Remove(thing2);
				if (thing2.ThingType != g_emThingType.Npc)
				{
					this.m_lisThingsWithoutNpc.Remove(thing2);
				}
				else
				{
					this.NpcList.Remove((ObnoVo.Npc)thing2);
				}
				this.m_mapThingbyID.Remove(thing2.ID);
				thing2 = null;
			}
			this.lisRemove.Clear();
			// The flag is cleared before the queue is flushed, so AddThing takes its normal path
			// and puts each queued thing into the lists.
			m_bIsSteping = false;
			if (this.delayList.Count > 0)
			{
				for (int l = 0; l < this.delayList.Count; l++)
				{
					this.AddThing(this.delayList[l]);
				}
				this.delayList.Clear();
			}
		}

		float m_fNpcUpdateTime;
		private int npclastindex = -1;
		private float m_fNpcLastUpdateTime = 0.2f;
		/// <summary>
		/// Runs JobStep on up to three NPCs per frame, in turn, with the last full pass time. A
		/// JobStep that returns false does not count towards the three. Invalid NPCs do count.
		/// Eleven visits in one frame stop the loop, so a frame never goes past that.
		/// </summary>
		private void NpcJobStep(float dt)
		{
			this.m_fNpcUpdateTime += dt;
			int loop = 0;
			for (int i = 0; i < 3; ++i)
			{
				++loop;
				this.npclastindex++;
				if (this.npclastindex >= this.NpcList.Count)
				{
					this.m_fNpcLastUpdateTime = this.m_fNpcUpdateTime;
					this.m_fNpcUpdateTime = 0;
					this.npclastindex = -1;
					break;
				}
				else
				{
					var thing = this.NpcList[this.npclastindex];
					if (thing.IsValid) 
					{
						if(thing.JobStep(this.m_fNpcLastUpdateTime) == false)
						{
							i--;
						}
					}

					if (loop > 10)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Walks the ID map, so things queued during Step are drawn too. Only valid, AtG things are
		/// drawn, and only if their grid is not dark, except player NPCs and attacker NPCs, which
		/// are drawn even in the dark.
		/// </summary>
		public void Render(float dt)
		{
			foreach (KeyValuePair<int, Thing> keyValuePair in m_mapThingbyID)
			{
				if (keyValuePair.Value != null && keyValuePair.Value.IsValid && (keyValuePair.Value.AtG))
				{
					if (!World.Instance.map.IsInDark(keyValuePair.Value.Key, true) || (keyValuePair.Value.ThingType == g_emThingType.Npc && ((keyValuePair.Value as Npc).IsPlayerThing || (keyValuePair.Value as Npc).EnemyType == g_emEnemyType.Attacker)))
					{
						keyValuePair.Value.Render(dt);
					}
				}
			}
		}

        public override void Destroy()
        {
            // Only the static accessor is cleared; the definitions and registered things stay in
            // this instance.
            Instance = null;
        }
    }
}
