/*
 * Resets the Tilemap on this object to a size-by-size grid, optionally fills every cell and then
 * sets visibility; SetTex swaps the material's _Mask texture.
 */
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

public class LingShowHelper: MonoBehaviour
{
    public void Init(int size, bool visible = false, bool fill = true)
    {
        Tilemap map = GetComponent<Tilemap>();
        map.ClearMap();
        // Max indices are size - 1 because cells start at 0, so size 64 gives cells 0 to 63.
        map.MaxGridX = size - 1;
        map.MaxGridY = size - 1;
        map.AllowPaintingOutOfBounds = false;
        map.IsBurshMode = true;
        map.RecalculateMapBounds();
        if (fill)
        {
            for (int i = 0; i < size; i++)
            {
                for(int j = 0; j< size; j++)
                {
                    map.SetTileData(i, j, 1, 0, 0);
                }
            }
            map.UpdateMesh();
        }
        map.IsVisible = visible;
    }

    public void SetTex(Texture tex)
    {
        Tilemap map = GetComponent<Tilemap>();
        map.Material.SetTexture("_Mask", tex);
    }
}
