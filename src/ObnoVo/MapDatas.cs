/*
 * Keeps per-cell map data on grids. EffectMapData stores, for each cell and effect kind, a base
 * value, flat and percentage bonuses, a formation time and a list of spreading sources, and
 * ElementMapData counts element pollution per cell. AddEffectSource spreads one
 * MapEffectSourceData over the cells around its key until the decayed value drops under 0.5 or
 * maxR is passed, and RemoveEffectSource repeats the same arithmetic to remove it. Reads go
 * through MapEffectData.GetValue, which sums the base with the sources' distance-decayed values,
 * optionally only sources in the target's Room area, then applies the bonuses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// One spreading effect; the same object is added to every cell it reaches, so removal by
    /// reference finds it again.
    /// </summary>
    public class MapEffectSourceData
    {
        public int key;
        public g_emMapEffectKind kind;
        public float value; //基础值
        public float failing; //成型倍率
        /// <summary>
        /// maxR from AddEffectSource; GetValue returns 0 beyond it.
        /// </summary>
        public int r; //最大距离
        /// <summary>
        /// Distance at which decay begins.
        /// </summary>
        public int failr = 1; //失效距离
        /// <summary>
        /// Ring number from the last visit of AddEffectSource's spread.
        /// </summary>
        public int realR;
        public MapEffectSourceData()
        {
            
        }

        public float GetValue(int tkey)
        {
            // Squared distance, compared with squared radii so the root is taken only when decay
            // applies.
            var dis = GridMgr.Inst.sqrDistance(key, tkey);
            if (dis > r * r)
            {
                return 0;
            }

            if (dis >= failr * failr)
            {
                // Example: value 10, failing 0.5, failr 1, target 3 cells away: dis 9 gives 10 *
                // 0.5^(3 - 1) = 2.5; at distance 1 the exponent is 0 and the full 10 returns.
                return value * Mathf.Pow(failing, Mathf.Sqrt(dis) - failr);
            }

            return value; //距离内返回该值衰变值
        }
    }

    /// <summary>
    /// 地图效果数据
    /// </summary>
    public class EffectMapData
    {
        /// <summary>
        /// Per cell, effect records keyed by (int)g_emMapEffectKind.
        /// </summary>
        private GridManagerEx<Dictionary<int, MapEffectData>> GMDEffect; //每个点的影响数据，浮点二位，

        public EffectMapData(int w, int h)
        {
            // w and h are not used; cells are created on demand.
            GMDEffect = new GridManagerEx<Dictionary<int, MapEffectData>>();
        }

        private Map map => World.Instance.map;

        /// <summary>
        /// 建筑的加成范围
        /// </summary>
        public MapEffectSourceData AddEffectSource(int key, g_emMapEffectKind kind, float value, float failing,
            int failr = 1, int maxR = 9999, float createtime = 0)
        {
            // Returns null for a zero value or a non-positive radius, registering nothing.
            if (value == 0 || maxR <= 0) return null;

            var source = new MapEffectSourceData()
            {
                value = value,
                key = key,
                kind = kind,
                failing = failing,
                r = maxR,
                failr = failr
            };
            int r = 0;
            GridMgr.Inst.DoAroundKey(key, 50, (i, node) =>
            {
                // Converts i into a ring r. i 0 gives len -0.5, raised to 0.1, and i 1 gives
                // exactly 0, nudged to 0.1, so i 0 to 8 give r 1; i 9 to 24 give r 2 and i 25
                // gives r 3. The nudge keeps exact integers from landing one ring lower.
                var len = (Mathf.Sqrt(i) - 1) / 2;
                if (len < 0) len = 0.1f; //中心点
                else if (len % 1f == 0) len += 0.1f; //修正
                r = Mathf.CeilToInt(len);
                float v = value;
                if (r >= failr)
                {
                    // Decay here uses the ring with one added to the exponent: value 10, failing
                    // 0.5, failr 1 gives 5, 2.5, 1.25 and 0.625 on rings 1 to 4, and 0.3125 on
                    // ring 5, where the callback returns false.
                    v = value * Mathf.Pow(failing, r - failr + 1);
                }

                // The 0.5 cutoff applies in absolute value to both positive and negative sources.
                if (r > maxR || (value > 0 && v < 0.5f) ||
                    (value < 0 && v > -0.5f)) return false;

                AddEffectSource(node, source, createtime);
                return true;
            });
            // Keeps r from the last callback call, which can be the ring that was rejected.
            source.realR = r;
            return source;
        }

        public void RemoveEffectSource(MapEffectSourceData source)
        {
            var temp = source.key;
            var value = source.value;
            var maxR = source.r;
            var failing = source.failing;
            var failr = source.failr;
            // Repeats AddEffectSource's ring and cutoff arithmetic with the values stored on the
            // source so the same cells are visited; changing one without the other leaves stale
            // sources.
            GridMgr.Inst.DoAroundKey(temp, 50, (i, node) =>
            {
                var r = 0;
                var len = (Mathf.Sqrt(i) - 1) / 2;
                if (len < 0) len = 0.1f; //中心点
                else if (len % 1f == 0) len += 0.1f; //修正
                r = Mathf.CeilToInt(len);
                float v = value;
                if (r >= failr)
                {
                    v = value * Mathf.Pow(failing, r - failr + 1);
                }

                if (r > maxR || (value > 0 && v < 0.5f) ||
                    (value < 0 && v > -0.5f)) return false;

                this.RemoveEffectSource(node, source);
                return true;
            });
        }

        /// <summary>
        /// 设置修道的基础值
        /// </summary>
        public void SetEffectBase(int key, g_emMapEffectKind kind, float value)
        {
            // Overwrites the base; AddEffectBase adds to it instead.
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                dic = new Dictionary<int, MapEffectData>();
                GMDEffect.SetGridData(key, dic);
            }

            if (!dic.TryGetValue((int) kind, out var data))
            {
                data = new MapEffectData();
                dic[(int) kind] = data;
            }

            data.basevalue = value;
        }

        private void AddEffectSource(int key, MapEffectSourceData source, float createtime = 0)
        {
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                dic = new Dictionary<int, MapEffectData>();
                GMDEffect.SetGridData(key, dic);
            }

            if (!dic.TryGetValue((int) source.kind, out var data))
            {
                data = new MapEffectData();
                dic[(int) source.kind] = data;
            }

            // During loading creattime is left as it is, so loaded cells keep their formation
            // time.
            if(!WorldMgr.Instance.IsLoading)
                data.creattime = createtime;
            // The list allows the same source twice; each Add needs its own Remove.
            data.effectsource.Add(source);
        }

        private void RemoveEffectSource(int key, MapEffectSourceData source)
        {
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                return;
            }

            if (!dic.TryGetValue((int) source.kind, out var data))
            {
                return;
            }

            // Removes the first reference-equal entry, since MapEffectSourceData does not override
            // Equals; a missing cell or kind is a no-op.
            data.effectsource.Remove(source);
        }

        public void AddEffectBase(int key, g_emMapEffectKind kind, float value)
        {
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                dic = new Dictionary<int, MapEffectData>();
                GMDEffect.SetGridData(key, dic);
            }

            if (!dic.TryGetValue((int) kind, out var data))
            {
                data = new MapEffectData();
                dic[(int) kind] = data;
            }

            data.basevalue += value;
        }

        public float GetEffectBase(int key, g_emMapEffectKind kind)
        {
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                return 0;
            }

            if (!dic.TryGetValue((int) kind, out var data))
            {
                return 0;
            }

            return data.basevalue;
        }

        public void AddEffect(int key, g_emMapEffectKind kind, float addv = 0, float addp = 0, bool leave = false,
            float createtime = 0)
        {
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                dic = new Dictionary<int, MapEffectData>();
                GMDEffect.SetGridData(key, dic);
            }

            if (!dic.TryGetValue((int) kind, out var data))
            {
                data = new MapEffectData();
                dic[(int) kind] = data;
            }
            // leave subtracts, so undoing a bonus needs the same addv and addp with leave true.
            if (!leave)
            {
                data.addv += addv;
                data.addp += addp;
            }
            else
            {
                data.addv -= addv;
                data.addp -= addp;
            }
            
            if(!WorldMgr.Instance.IsLoading)
                data.creattime = createtime;
        }

        public MapEffectData GetEffectData(int key, g_emMapEffectKind kind)
        {
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                return null;
            }

            if (!dic.TryGetValue((int) kind, out var data))
            {
                return null;
            }

            return data;
        }

        public float GetEffect(int key, g_emMapEffectKind kind, float bvalue = 0, bool checktime = false)
        {
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                // With no data the caller's bvalue comes back unchanged, with no bonuses.
                return bvalue;
            }

            if (!dic.TryGetValue((int) kind, out var data) || data == null)
            {
                return bvalue;
            }

            bool checkroom = true;
            // Room filtering is off for Ling, LingAddion and every kind at or after ZFail in the
            // enum, so reordering the enum changes which kinds sum sources regardless of areas.
            if (kind == g_emMapEffectKind.LingAddion || kind == g_emMapEffectKind.Ling || kind >= g_emMapEffectKind.ZFail)
                checkroom = false;

            return data.GetValue(key, bvalue, checkroom, checktime);
        }

        public float GetEffectMax(int key, g_emMapEffectKind kind, float bvalue = 0)
        {
            Dictionary<int, MapEffectData> dic = GMDEffect.GetGridData(key);
            if (dic == null)
            {
                return bvalue;
            }

            if (!dic.TryGetValue((int) kind, out var data))
            {
                return bvalue;
            }

            return data.GetMaxValue(key, bvalue);
        }

        public class MapEffectData
        {
            public float basevalue; //设置的基础值
            public float addv; //加成
            public float addp; //增幅
            public float creattime; // 形成时间，计算聚灵
            public List<MapEffectSourceData> effectsource = new List<MapEffectSourceData>(); //影响源

            public float GetValue(int tkey, float bvalue = 0, bool checkroom = true, bool checktime = false)
            {
                // A bvalue of 0 means the stored basevalue is used, so an explicit base of 0
                // cannot be passed.
                if (bvalue == 0) bvalue = basevalue;
                AreaBase t = null;
                // A source counts only when CheckArea returns for its key the same Room result as
                // for the target.
                if (checkroom) t = AreaMgr.Instance.CheckArea(tkey, "Room");
                for (int i = 0; i < effectsource.Count; i++)
                {
                    if(effectsource[i] == null)
                        continue;
                    if (!checkroom || AreaMgr.Instance.CheckArea(effectsource[i].key, "Room") == t)
                    {
                        var v = effectsource[i].GetValue(tkey);
                        bvalue += v;
                    }
                }

                if (!checktime)
                    return bvalue * (1 + addp) + addv;
                else
                {
                    // Mathf.Lerp clamps its t to 0..1, so the value ramps from 0 to full over 600
                    // of TolSecond after creattime; 300 elapsed gives half.
                    return (bvalue * (1 + addp) + addv) *
                           Mathf.Lerp(0, 1, (World.Instance.TolSecond - creattime) / 600);
                }
            }

            /// <summary>
            /// Like GetValue, but takes the largest of the base and each same-room source instead
            /// of summing, always checking rooms: base 2 with sources giving 3 and 5 yields 5
            /// before bonuses.
            /// </summary>
            public float GetMaxValue(int tkey, float bvalue = 0)
            {
                if (bvalue == 0) bvalue = basevalue;
                var t = AreaMgr.Instance.CheckArea(tkey, "Room");
                for (int i = 0; i < effectsource.Count; i++)
                {
                    var t2 = AreaMgr.Instance.CheckArea(effectsource[i].key, "Room");
                    if (t2 == t)
                    {
                        bvalue = Mathf.Max(effectsource[i].GetValue(tkey), bvalue);
                    }
                }

                return bvalue * (1 + addp) + addv;
            }
        }
    }

    /// <summary>
    /// 元素数据管理
    /// </summary>
    public class ElementMapData
    {
        private GridManagerEx<FoulsData> m_cFouls; //污染图
        
        public class FoulsData
        {
            /// <summary>
            /// Slot kind - 1 holds that kind's count, so kinds 1 to 5 fit.
            /// </summary>
            public int[] Fouls = new int[5]; //每个点的对应的元素污染量
        }
        
        private Map map => World.Instance.map;

        /// <summary>
        /// 地图元素数据构造函数
        /// </summary>
        public ElementMapData(int size)
        {
            // size is not used; cells are created on demand.
            m_cFouls = new GridManagerEx<FoulsData>();
        }


        /// <summary>
        /// 添加一点的元素
        /// </summary>
        public void SetElement(int key, g_emElementKind kind)
        {
            var data = m_cFouls.GetGridData(key);

            if (data == null)
            {
                data = new FoulsData();
                m_cFouls.SetGridData(key, data);
            }

            data.Fouls[(int) kind - 1]++;
        }

        public void RemoveElement(int key, g_emElementKind kind)
        {
            var data = m_cFouls.GetGridData(key);

            if (data != null)
            {
                // Decrements with no lower bound; a cell without data is left alone.
                data.Fouls[(int) kind - 1]--;
            }
        }

        public int GetElement(int key)
        {
            var data = m_cFouls.GetGridData(key);

            if (data == null)
                return 0;
            var fmod = 0;
            for (int i = 0; i < data.Fouls.Length; i++)
            {
                if (data.Fouls[i] > 0)
                {
                    // Bit i + 1 stands for slot i, which is kind i + 1, so the bit index equals
                    // the kind value: counts [0, 2, 0, 1, 0] set bits 2 and 4, giving 20.
                    fmod |= (1 << (i + 1));
                }
            }

            return fmod;
        }

        public bool CheckElement(int value, g_emElementKind kind)
        {
            // Tests the bit whose index is the kind value, as GetElement sets it: 20 with kind 2
            // is true, with kind 1 false.
            return (value & (1 << (int) kind)) > 0;
        }
    }
}
