/*
 * Keeps a serialized snow amount byte per grid cell, grows or melts it on a background thread, and
 * publishes it as a blurred texture to the terrain and floor-snow renderers. The main-thread Step
 * and the worker hand off through the Updating flag. When the flag is false, Step uploads the
 * current bytes and sets it; the worker then walks every cell once, clears it, and sleeps before
 * looking again. Init allocates fresh bytes, while LoadInit keeps the deserialized ones, and both
 * start the worker. Destroy ends the worker loop and frees the texture.
 */
using Newtonsoft.Json;
using System;
using System.Threading;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SnowData
    {
        [JsonProperty]
        private byte[] data;

        public UnityEngine.Texture Snow
        {
            get;
            private set;
        }

        private int UpdateFrame = -1;
        private float UpdateDt = 2f;
        private FoW.FogOfWarBlur _blur = new FoW.FogOfWarBlur();

        private Map map
        {
            get
            {
                return World.Instance.map;
            }
        }

        private int TolCount;

        private bool Updating = false;

        private int StepCount = 200;

        private int curPoint = -1;

        private System.Threading.Thread UpdateThred;

        private float BeginUpdateTime;

        private UnityEngine.Texture2D GridSnow;

        private System.Threading.Thread UpdateThread;
        private float TimeScale;
        private bool ThreadRuning;

        public void Init(int x, int y)
        {
            data = new byte[x * y];
            TolCount = x * y;
            // Batch size used only when UpdateSnow gets a count of 0; for a 200 by 200 map, 40000
            // / 300 = 133.
            StepCount = Mathf.Clamp(TolCount / 300, 100, 500);
            InitThread();
        }

        public void LoadInit(int x, int y)
        {
            TolCount = x * y;
            StepCount = Mathf.Clamp(TolCount / 300, 100, 500);
            InitThread();
        }

        private int GetIndex(int x, int y)
        {
            return y * map.Size + x; //行优先
        }

        private int GetIndex(int key)
        {
            int x, y;
            GridMgr.Inst.Key2P(key, out x, out y);
            return GetIndex(x, y);
        }

        public byte GetSnow(int key)
        {
            int i = GetIndex(key);
            return data[i];
        }

        public void UpdateTex()
        {
            if (GridSnow == null)
            {
                // One byte per texel at map.Size squared, so LoadRawTextureData needs data to hold
                // exactly map.Size * map.Size bytes.
                GridSnow = new UnityEngine.Texture2D(map.Size, map.Size, TextureFormat.Alpha8, false);
                GridSnow.wrapMode = TextureWrapMode.Clamp;
                GridSnow.filterMode = UnityEngine.FilterMode.Bilinear;
            }
            GridSnow.LoadRawTextureData(data);
            GridSnow.Apply();
            Snow = _blur.Apply(GridSnow, new FoW.Vector2i(map.Size, map.Size), 1, 1, FoW.FogOfWarBlurType.Bilinear);
            MapRender.Instance.Terrain1.SetSnowTex(Snow);
            MapRender.Instance.Terrain2.SetSnowTex(Snow);
            MapRender.Instance.GetTilemap(g_emTileMapType.FloorSnow).Material.SetTexture("_Snow", Snow);
        }

        private void InitThread()
        {
            // Keeps a second Init or LoadInit from starting another worker while one is alive; the
            // field returns to null when the loop exits.
            if (UpdateThread != null)
            {
                return;
            }
            UpdateThread = new Thread(UpdateThreadMain);
            ThreadRuning = true;
            UpdateThread.IsBackground = true;
            UpdateThread.Start();
        }

        private void UpdateThreadMain()
        {
            float last = 0;
            try
            {
                while (ThreadRuning)
                {
                    if (ObnoVo.World.Instance == null)//游戏结束了！
                    {
                        ThreadRuning = false;
                        break;
                    }
                    if (Updating)
                    {
                        UpdateSnow(TolCount);
                    }
                    else
                    {
                        // last held the world time at the end of the previous sleep (0 at first),
                        // so this yields elapsed world seconds. The sleep is a fixed millisecond
                        // budget minus that time, never below 10 ms.
                        last = World.Instance.TolSecond - last;
                        int sleep = (int)(2352.9412f - last * 1000);
                        sleep = Mathf.Max(sleep, 10);
                        if (sleep > 0)
                        {
                            System.Threading.Thread.Sleep(sleep);
                        }
                        if (ObnoVo.World.Instance == null)//游戏结束了！
                        {
                            ThreadRuning = false;
                            break;
                        }
                        last = World.Instance.TolSecond;
                    }
                }
            }
            catch (Exception e)
            {
                KLog.Err(e.ToString());
                ThreadRuning = false;
            }
            UpdateThread = null;
        }

        public void Step(float dt)
        {
            if (!this.Updating)
            {
                this.UpdateTex();
                this.Updating = true;
            }
            // The worker scales its rates by this copy, refreshed every Step, rather than reading
            // Time.timeScale itself.
            TimeScale = Time.timeScale;
        }

        private void UpdateSnow(int count = 0)
        {
            lock (data)//加锁以防被map.clean
            {
                // With count equal to TolCount the loop visits every cell once. The wrap that
                // resets curPoint and clears Updating then happens on the first iteration of the
                // next call.
                count = (count == 0 ? StepCount : count);
                for (int s = 0; s < count; s++)
                {
                    if (!ThreadRuning)
                    {
                        return;
                    }
                    curPoint++;
                    if (curPoint >= TolCount)
                    {
                        curPoint = -1;
                        Updating = false;
                        break;
                    }
                    int myi = curPoint;
                    TerrainDef def = map.Terrain.GetTerrain(myi);
                    float snowrate = 1;
                    // IsSnowed also serves as a per-terrain rate multiplier; 0 skips the cell and
                    // leaves its value as it is.
                    if (def == null || def.IsSnowed == 0)//土地不受雪影响
                    {
                        continue;
                    }
                    if (def != null)
                    {
                        snowrate = def.IsSnowed;
                    }
                    float tem = map.GetTemperature(myi);
                    float v = (float)data[curPoint] / 255f;
                    // Snow builds outside Room areas below 1 degree while it snows, or anywhere
                    // below -40. It melts at 1 degree or more; otherwise it stays unchanged.
                    if ((tem < 1 && map.World.Weather.CurWeather == g_emWeatherKind.Snow) && AreaMgr.Instance.CheckArea(myi, "Room") == null
                    || tem < -40)
                    {
                        v += 0.0039f * (map.World.Weather.CurWeatherWeight > 0.4f ? 2 : 1) * TimeScale * snowrate;
                    }
                    else if (tem >= 1)
                    {
                        v -= 0.0078f * TimeScale;
                    }
                    v = UnityEngine.Mathf.Clamp(v, 0f, 1f);
                    // The cast truncates. With TimeScale 1, weight above 0.4 and rate 1, a cell at
                    // 100 gets 100/255 + 0.0078 = 0.39996, times 255 = 101.99, stored as 101.
                    // Melting from 100 gives 98.01, stored as 98.
                    data[curPoint] = (byte)(v * 255);
                }
            }
        }

        /// <summary>
        /// Sets every cell to v and uploads the texture at once instead of waiting for the next
        /// Step hand-off.
        /// </summary>
        public void AllSnow(byte v)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = v;
            }
            UpdateTex();
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(this.GridSnow);
            ThreadRuning = false;
        }
    }
}
