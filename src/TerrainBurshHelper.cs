/*
 * Paints terrain splat masks for a tilemap. Init sizes a control mask at four texels per cell,
 * fills it red and binds it, together with a colour mask, to the tilemap material. The colour mask
 * is static and shared by every instance; it is created and cleared to opaque black only when none
 * exists, and is destroyed by whichever instance is destroyed. DrawBrush blends a randomly chosen
 * brush into the masks around a cell and writes tiles. Changes appear only after UpdateMask
 * uploads both textures and rebuilds the mesh.
 */
using UnityEngine;
using CreativeSpore.SuperTilemapEditor;
using ObnoVo;

public class TerrainBurshHelper : MonoBehaviour {

	Tilemap map;
	public Texture2D mask;
	static public Texture2D colormask;
	public Texture2D[] brushs;
	/// <summary>
	/// Mask texels per tile cell along each axis.
	/// </summary>
	int mapMask = 4;
	int MapSize = 256;
	public bool DrawColorMask = false;

	public void Init (int size) {
		MapSize = size;
		map = GetComponent<Tilemap>();
		map.MaxGridX = MapSize -1;
		map.MaxGridY = MapSize -1;
		map.AllowPaintingOutOfBounds = false;
		map.IsBurshMode = true;
		map.RecalculateMapBounds();
		mask = new Texture2D(MapSize * mapMask, MapSize * mapMask, TextureFormat.RGBA32, false);
        bool newColorMask = colormask == null;
        if (newColorMask)
        {
            colormask = new Texture2D(MapSize * mapMask, MapSize * mapMask, TextureFormat.RGBA32, false);
        }
        for (int i = 0; i < mask.width; i++)
        {
            for (int j = 0; j < mask.height; j++)
            {
                mask.SetPixel(i, j, new Color(1f, 0f, 0f, 1f));
                if (newColorMask)
                    colormask.SetPixel(i, j, new Color(0f, 0f, 0f, 1f));
            }
        }
		map.Material.SetTexture("_ControlMask", mask);
        map.Material.SetTexture("_ColorMask", colormask);
    }

    void OnDestroy()
    {
        Destroy(colormask);
        colormask = null;
    }

    public void SetSnowTex(Texture tex) {
		map.Material.SetTexture("_Snow", tex);
	}

	/// <summary>
	/// Apply(false) uploads the pixel edits without recalculating mipmaps.
	/// </summary>
	public void UpdateMask() {
        mask.Apply(false);
        colormask.Apply(false);
        map.UpdateMesh();
	}

	public void SetTexture(int index, Texture2D tex) {
        map.Material.SetTexture("_Splat" + index, tex);
    }

	public void DrawBrush(int PuX,int PuY, int index, Color vcolor, bool hide = false, bool outline = false) {
        // Index 0, and any value outside 1 to 3, paints red.
        Color color = Color.red;
        if (index == 1)
        {
			color = Color.green;
        }
        else if (index == 2)
        {
            color = Color.blue;
        }else if(index == 3)
        {
            color = Color.clear;
        }

        DrawBrush(mask, PuX, PuY, color, hide, outline);
        // White is replaced by the opaque black the colour mask starts with.
        if (vcolor == Color.white)
            vcolor = new Color(0, 0, 0, 1);

        
        if (DrawColorMask) {
            // Hide is passed so the tiles are not written a second time.
            DrawBrush(colormask, PuX, PuY, vcolor, true);
        }
    }

    public void DrawBrush(Texture2D tex, int PuX, int PuY, Color c,bool hide = false,bool outline = false)
    {
        if (!hide)
        {
            map.SetTileData(PuX, PuY, 0, 0, 0);
            if (outline)
            {
                // With outline set, the eight neighbouring cells are written too.
                map.SetTileData(PuX - 1, PuY +1, 0, 0, 0);
                map.SetTileData(PuX, PuY + 1, 0, 0, 0);
                map.SetTileData(PuX + 1, PuY + 1, 0, 0, 0);

                map.SetTileData(PuX - 1, PuY, 0, 0, 0);
                map.SetTileData(PuX + 1, PuY -1, 0, 0, 0);

                map.SetTileData(PuX, PuY - 1, 0, 0, 0);
                map.SetTileData(PuX - 1, PuY - 1, 0, 0, 0);
                map.SetTileData(PuX + 1, PuY, 0, 0, 0);
            }
        }

        PuX = PuX * mapMask;
        PuY = PuY * mapMask;

        Texture2D tex2d = brushs[Random.Range(0, brushs.Length)];
        // Centres the brush footprint on the cell's 4x4 texel block. The footprint is the brush
        // size times 4/8 texels, so a 16-pixel brush covers 8 texels; the start moves back (8 - 4)
        // / 2 = 2, and cell 10 starts at texel 38.
        PuX -= ((int)(tex2d.width *  mapMask / 8f) - mapMask) / 2;
        PuY -= ((int)(tex2d.height *  mapMask / 8f) - mapMask) / 2;

        for (int x = 0; x < tex2d.width; x++)
        {
            for (int y = 0; y < tex2d.height; y++)
            {
                float xp = x * mapMask / 8f;
                float yp = y * mapMask / 8f;
                // x * 4 / 8 is fractional for odd x, so only every other brush pixel is sampled,
                // halving the brush.
                if (xp % 1f > 0f || yp % 1f > 0f)
                    continue;
                int xp1 = (int)xp;
                int yp1 = (int)yp;
                int x1 = PuX + xp1;
                int y1 = PuY + yp1;
                Color alpha = tex2d.GetPixel(x, y);
                // Brush alpha scaled by 0.8 is the blend weight, so even an opaque brush pixel
                // keeps 20% of the old texel.
                float a = alpha.a * 0.8f;

                Color origin = tex.GetPixel(x1, y1);
                origin = Color.Lerp(origin, c, a);
                tex.SetPixel(x1, y1, origin);
            }
        }
    }
}
