using UnityEngine;
using System;
using ObnoVo;
using FairyGUI;
using CreativeSpore.SuperTilemapEditor;
public class GMyLoader : GLoader
{
	public GMyLoader()
	{
	}

	protected override void LoadExternal()
	{
		if(this.url.StartsWith("thing://"))
		{
			LoadThing();
			return;
		}
		else if(this.url.StartsWith("https://") || this.url.StartsWith("http://"))
		{
			LoadWWW(this.url);
		}
		else if(this.url.StartsWith("thingid://"))
		{
			LoadThingID();
		}
		else
		{
			LoadPath(this.url, Color.white, Color.white);
		}
	}

	void LoadWWW(string path)
	{
		// A null texture from the pool is reported as a load failure; otherwise the whole texture
		// is wrapped.
		RenderPool.Instance.GetWWWTexture(path, (obj)=>{
			if(obj == null)
				onExternalLoadFailed ();
			else
				onExternalLoadSuccess(new NTexture(obj));
		});
	}

	void LoadPath(string path, Color color, Color defcolor, string shader=null, string maskpath=null)
	{
		Sprite masksprite = null;
		Vector2 maskoffset = Vector2.zero;
		// A mask is wanted only when a mask path is given. If that sprite is missing, a second
		// name is built by dropping the last character of the main path and appending "_alp", so
		// "roof3" is retried as "roof_alp".
		bool hasmask = !string.IsNullOrEmpty(maskpath);
		if(hasmask)
		{
			masksprite = RenderPool.Instance.GetSprite(maskpath);
			if(masksprite == null)
			{
				maskpath = path.Substring(0, path.Length - 1) + "_alp";
				masksprite = RenderPool.Instance.GetSprite(maskpath);
			}
		}
		// When a mask was asked for but neither name found a sprite, the material tint gives way
		// to defcolor, which LoadThing passes as the definition's own color.
		Color usecolor = (!hasmask || masksprite != null) ? color : defcolor;
		Texture2D masktexture = masksprite != null ? masksprite.texture : null;
		if(RenderPool.Instance != null)
		{
			Sprite sprite;
			sprite = RenderPool.Instance.GetSprite(path);
			if(sprite != null)
			{
				if(masksprite != null)
				{
					// Places the mask over the sprite in mask-texture UV units: the gap between
					// the two atlas rect origins, corrected by the pivot difference. Mask rect x
					// 100, sprite rect x 20, equal pivots and a 512-wide mask texture give 80 /
					// 512 = 0.15625.
					float offx = masksprite.textureRect.x + (masksprite.pivot.x - sprite.pivot.x) - sprite.textureRect.x;
					float offy = masksprite.textureRect.y + (masksprite.pivot.y - sprite.pivot.y) - sprite.textureRect.y;
					maskoffset = new Vector2(offx / masksprite.texture.width, offy / masksprite.texture.height);
				}
				onExternalLoadSuccess(new NTexture(sprite.texture, sprite.textureRect, 1, 1){ stuffColor = usecolor, shader = shader, maskTexture = masktexture, maskUVOffst = maskoffset});
			}
			else
				onExternalLoadFailed();
		}
		else
		{
			// With no render pool the path is loaded from Resources as a whole texture, and no
			// mask offset is set.
			Texture2D texture = (Texture2D)Resources.Load(path, typeof(Texture2D));
			if(texture != null)
				onExternalLoadSuccess(new NTexture(texture){ stuffColor = usecolor, shader = shader, maskTexture = masktexture});
			else
				onExternalLoadFailed();
		}
	}

	void LoadThingID()
	{
		string id = this.url.Substring(10);
		int thingid = int.Parse(id);
		Thing thing = ThingMgr.Instance.FindThingByID(thingid);
		if(thing == null)
		{//找不到也就返回默认的
			onExternalLoadFailed ();
			return;
		}
		string texpath = null;
		string stuffname = thing.StuffDef!=null?thing.StuffDef.Name:null;
		if(thing.ThingType == g_emThingType.Item)
		{
			ItemThing itemthing = thing as ItemThing;
			// A FaBao item takes its texture from the item definition named by Fabao.Oitem instead
			// of its own.
			if(itemthing.IsFaBao)
			{
				texpath = ThingMgr.Instance.GetDef(g_emThingType.Item, itemthing.Fabao.Oitem).GetTexPath();
			}
		}
		LoadThing(thing.ThingType, thing.def.Name, stuffname, texpath);
	}
	/// <summary>
	/// Color starts as the definition color. A material replaces it with the material's main, floor
	/// or roof color, and NoColour forces white.
	/// </summary>
	void LoadThing(g_emThingType thingtype, string thingname, string stuffname, string texpath = null)
	{
		ThingDef def = ThingMgr.Instance.GetDef(thingtype, thingname);
		if(def == null)
		{
			onExternalLoadFailed();
			return ;
		}
		bool bshader = false;
		if (def.Type == g_emThingType.Building)
		{
			bshader = true;
		}
		Color color = def.Color;
		ThingDef stuffdef = null;
		if(!string.IsNullOrEmpty(stuffname))
		{//以东西
			stuffdef = ThingMgr.Instance.GetDef(g_emThingType.Item, stuffname);
			color = stuffdef.Item.BeMaterial.ColorWhenBeMain;
			//floor and roof
			if(def.Building != null)
			{
				if(def.Building.IsFloor > 0)
				{
					color = stuffdef.Item.BeMaterial.ColorWhenBeFloor;
				}
				else if(def.Building.IsRoof > 0)
				{
					color = stuffdef.Item.BeMaterial.ColorWhenBeRoof;
				}
				if(def.Building.NoColour > 0)
				{
					color = Color.white;
				}
			}
		}
		// A texpath passed in from LoadThingID wins over the definition's TexPath. With neither,
		// the tile ID route below is tried.
		if(string.IsNullOrEmpty(texpath))
			texpath = def.TexPath;
		if(!string.IsNullOrEmpty(texpath))
		{
			string texpath_def = texpath;
			string texpath_real = texpath;
			if(stuffdef != null)
			{
				// Wood materials switch to a "_Wood" variant only when that sprite exists in the
				// render pool.
				if(stuffdef.Item.Lable == g_emItemLable.Wood || stuffdef.Item.Lable == g_emItemLable.WoodBlock)
				{//木头
					string texpath_wood = texpath +"_Wood";
					Sprite sp = RenderPool.Instance.GetSprite(texpath_wood);
					if(sp != null)
					{
						texpath_real = texpath_wood;
					}
				}
			}
			string maskpath = string.Empty;
			if(bshader)
				maskpath = texpath_real +"_alp";
			string shader = "Sprites/Sprites-UIStuff";
			if(string.IsNullOrEmpty(stuffname))
				shader = null;
			LoadPath(texpath_real, color, def.Color, shader, maskpath);
			return ;
		}
		else if(def.TileID != 0 || (def.Building != null && def.Building.IsFloor > 0))
		{
			int tileid = def.TileID;
			if(def.Building != null && def.Building.IsFloor > 0)
			{
				TerrainDef tdef = TerrainMgr.Instance.GetTerraniDef(def.Building.FloorDefName);
				tileid = tdef.TiledID;
			}
			if(def.Building != null && def.Building.BeMade.InheritStuffTileID > 0 && stuffdef != null)
			{
				tileid = stuffdef.Item.BeMaterial.BuildingTileIDWhenBeMain;
			}
			string shader = "Sprites/Sprites-UIStuff";
			// Without a material there is no shader. Things with their own TileID also get none
			// unless they are floors or inherit the material tile ID.
			if(string.IsNullOrEmpty(stuffname) || (def.TileID != 0 && (def.Building == null || (def.Building.BeMade.InheritStuffTileID == 0 && def.Building.IsFloor <= 0))))
				shader = null;
			Tileset ts = MapRender.Instance.GetTilemap(g_emTileMapType.PlantBuilding).Tileset;
                                                // Multiplying a Unity Color by 0.5 halves alpha as
                                                // well as RGB.
                                                if(def.Building != null && def.Building.IsFloor > 0)
				color *= 0.5f;
			// Positive IDs are static tiles. Negative IDs name an animated brush by their absolute
			// value, so -12 finds brush 12. Zero falls through to the failure below.
			if(tileid > 0)
			{
				Tile tile = ts.GetTile(tileid);
				onExternalLoadSuccess(new NTexture(ts.AtlasTexture){uvRect = tile.uv, stuffColor = color, shader=shader});
				return ;
			}
			else if(tileid < 0)
			{//动画帧
				TilesetBrush brush = ts.FindBrush(-tileid);
				onExternalLoadSuccess (new NTexture (ts.AtlasTexture) { 
					uvRect = brush.GetAnimUV (),
					stuffColor = color,
					shader = shader
				});
				return ;
			}
		}
		onExternalLoadFailed();
	}
	void LoadThing()
	{
		string res = this.url.Substring(8);
		string[] list = res.Split(',');
		g_emThingType thingtype = (g_emThingType)int.Parse(list[0]);
		string thingname = list[1];
		string stuffname = string.Empty;
		if(list.Length > 2)
			stuffname = list[2];
		LoadThing(thingtype, thingname, stuffname);
	}
}
