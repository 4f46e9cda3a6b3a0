/*
 * Simulates one map plant. Each OnStep reads the temperature, ling, fertility, light and autumn
 * values for the plant's cell, then either withers it, rests it, heals it, or moves GrowProgress
 * and, once it is grown, HarvestProgress toward 100. PlantState, the grown and dying flags and the
 * two progress values are shared by the step logic, the harvest and drop methods, the texture and
 * size updates and the save routines, so state changes are followed by UpdateTex or UpdateSize to
 * keep the PlantView in step. OnInit must run before stepping because it sets the per-step rates.
 * UpdateTex and UpdateSize do nothing until OnDraw has created the view.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

/// <summary>
/// Plant Thing， 植物
/// </summary>
namespace ObnoVo
{
    /// <summary>
    /// With opt-in serialization only the JsonProperty fields go through the JSON serializer;
    /// progress, lifespan, state and flags are carried by the SL_Plant array instead.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PlantThing : Thing
    {
        /// <summary>
        /// Counts down by dt in OnStep. When it reaches zero, m_bGoingDie is set, which later lets
        /// a plant that has withered to zero be removed.
        /// </summary>
        float m_fLifespan;//寿命
        /// <summary>
        /// Reproduction countdown. It starts when harvest ripening first reaches 100 and is reset
        /// to half the growth time after each attempt.
        /// </summary>
        float m_fReproduceTime;//繁殖时间
        //生长状态枚举
        g_emPlantState m_cPlantState;

        /// <summary>
        /// Set when GrowProgress reaches 100. After that, OnStep advances HarvestProgress instead
        /// of GrowProgress, and UpdateSize stops rescaling the plant.
        /// </summary>
        bool m_bGrowUp;//资源成熟
        bool m_bGoingDie;//即将死亡
        /// <summary>
        /// Per-dt progress rates computed in OnInit from HarvestDays and GrowDays. A zero harvest
        /// rate marks a plant whose withering eats GrowProgress instead of HarvestProgress.
        /// </summary>
        float m_fHarvestValue;//收获成长值
        float m_fGrowValue;//植株成长值
        float laststep;

        /// <summary>
        /// Bonus added to the growth multiplier. While it is above zero, OnStep ignores the wither
        /// conditions.
        /// </summary>
        [JsonProperty]
        public float GrowAddP;

        /// <summary>
        /// Remaining duration of GrowAddP. OnStep subtracts dt and clears both fields when it runs
        /// out. While it is above zero, rest time is also skipped.
        /// </summary>
        [JsonProperty]
        public float GrowAddKeep;//由于事件影响

        [JsonProperty]
        public bool GlowPlant;

        [JsonProperty]
        public float Age; //年龄

        /// <summary>
        /// Last sprite path sent to the view, so UpdateTex can skip redundant changes.
        /// </summary>
        string lasttex;

        public PlantThing()
        {
        }

        public PlantThing(Map _map) : base(g_emThingType.Plant, _map, g_emThingDir.Down)
        {
        }

        //收获进度
        public float HarvestProgress { get; set; }
        //成长进度
        public float GrowProgress { get; set; }
        //是否是休眠状态
        public bool IsRest { get; private set; }
        //收获资源完全成熟了
        public bool IsRiped { get { return HarvestProgress >= 100f; } }
        public bool GrowDisable { get; private set; }//是否不可生长
        public PlantView View { get; private set; }

        public float GrowEfficiency { get; private set; }//成长系数
        public g_emPlantWitherReason WitherReason { get; private set; }//枯萎原因

        /// <summary>
        /// Maps progress to a 0..10 level, for example 5 → 3, 45 → 7, and 100 → 13, clamped to 10.
        /// UpdateElement compares this level before and after a step.
        /// </summary>
        public int GrowProgresLevel
        {
            get
            {
                return Mathf.Clamp(3 + (int)(GrowProgress / 10f), 0, 10);
            }
        }

        public g_emPlantState PlantState
        {
            get
            {
                return m_cPlantState;
            }
            private set
            {
                if (m_cPlantState == value)
                    return;
                m_cPlantState = value;
            }
        }

        /// <summary>
        /// Alive means any state ordered at or before Wither in g_emPlantState.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return m_cPlantState <= g_emPlantState.Wither;
            }
        }

        public override bool IsHide
        {
            get
            {
                return m_cPlantState == g_emPlantState.Hide;
            }
        }

        /// <summary>
        /// Fixed layout of eight floats: 0 harvest, 1 growth, 2 rest flag, 3 lifespan, 4 reproduce
        /// timer, 5 state as int, 6 grown flag, 7 dying flag. OnLoadSaveData must read the same
        /// indices.
        /// </summary>
        protected override void OnGetSaveData(SL_Thing rs)
        {
            rs.Plant = new SL_Plant();
            rs.Plant.P = new float[8];
            rs.Plant.P[0] = HarvestProgress;
            rs.Plant.P[1] = GrowProgress;
            rs.Plant.P[2] = IsRest ? 1 : 0;
            rs.Plant.P[3] = m_fLifespan;
            rs.Plant.P[4] = m_fReproduceTime;
            rs.Plant.P[5] = (int)m_cPlantState;
            rs.Plant.P[6] = m_bGrowUp ? 1 : 0;
            rs.Plant.P[7] = m_bGoingDie ? 1 : 0;
        }

        /// <summary>
        /// Booleans come back true only for exactly 1, matching the 1/0 written by OnGetSaveData.
        /// </summary>
        protected override void OnLoadSaveData(SL_Thing rs)
        {
            HarvestProgress = rs.Plant.P[0];
            GrowProgress = rs.Plant.P[1];
            IsRest = rs.Plant.P[2] == 1;
            m_fLifespan = rs.Plant.P[3];
            m_fReproduceTime = rs.Plant.P[4];
            m_cPlantState = (g_emPlantState)(int)rs.Plant.P[5];
            m_bGrowUp = rs.Plant.P[6] == 1;
            m_bGoingDie = rs.Plant.P[7] == 1;
        }

        //设置生长影响效果
        public void SetGrowEffectAddP(float v, float t)
        {
            // Sets a temporary growth bonus v that lasts t units of dt, counted down in OnStep.
            GrowAddP = v;
            GrowAddKeep = t;
        }

        /// <summary>
        /// Returns 0 for dead plants, 1 for non-growing ones, and otherwise maps HarvestProgress
        /// above HarvestValueMin*100 onto HarvestValueMin..1.
        /// </summary>
        public float GetHarvestValue()
        {
            if (!IsAlive)
                return 0;
            if (GrowDisable)
                return 1;

            if (HarvestProgress < def.Harvest.HarvestValueMin * 100)
                return 0;

            if (def.Harvest.HarvestValueMin >= 1)
                return 1;

            // Example: with HarvestValueMin 0.4 and HarvestProgress 70, (70-40)/60 = 0.5 and
            // Lerp(0.4, 1, 0.5) = 0.7. Any progress below 40 already returned 0.
            return Mathf.Lerp(def.Harvest.HarvestValueMin, 1, (HarvestProgress - def.Harvest.HarvestValueMin * 100) / ((1 - def.Harvest.HarvestValueMin) * 100));
        }


        //thingid< 10 是游戏植物， ID>=10是机器生产的植物
        //获取植物资源
        public List<ItemThing> DoHarvest(Npc npc, bool needcarry = true, float addfix = 1f)
        {
            // Harvesting fails with null for burnt plants, plants without harvest items, or a
            // harvest value of zero. Otherwise it drops items scaled by the harvest value times
            // addfix, resets ripening and may turn the plant into a stump.
            if (PlantState == g_emPlantState.FireDie)
                return null;

            if (def.Harvest == null || def.Harvest.HarvestItems == null)
                return null;


            var v = GetHarvestValue();
            if (v == 0)
                return null;


            // The ling moved into the drops is LingV × 0.536 × the harvest value. For example,
            // LingV 100 at value 0.7 gives about 37.5, which is then taken from the plant by
            // AddLing.
            float msx = LingV * 0.8f * 0.67f * GetHarvestValue(); 

            // Plants flagged GlowPlant also drop the high-grade item list, on top of the normal
            // list.
            if (GlowPlant && def.Harvest.HighHarvestItems != null)
                map.DropItems(def.Harvest.HighHarvestItems, npc, Key, GetHarvestValue() * addfix, needcarry, needcarry, msx);

            if (def.Harvest == null)
                return null;

            List<ItemThing> lis = null;

            AddLing(-msx);
            lis = map.DropItems(def.Harvest.HarvestItems, npc, Key, GetHarvestValue() * addfix, needcarry, needcarry, msx);

            // Ripening restarts from zero, and the Growing state makes the next step route through
            // the grown branch again because m_bGrowUp stays set.
            HarvestProgress = 0;
            PlantState = g_emPlantState.Growing;

            // Plants with WitherDestroy set are cut after harvesting, becoming a stump or being
            // removed, depending on CutRemove's test.
            if (def.Plant.WitherDestroy > 0)
                CutRemove();

            UpdateTex();

            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);

            return lis;
        }

        /// <summary>
        /// Marks the plant as burnt and keeps it in place. OnStep then only rolls for spring
        /// regrowth. Unlike UpdateTex, this calls View without a null check, so a view must exist.
        /// </summary>
        public void FireRemove()
        {
            PlantState = g_emPlantState.FireDie;
            SetLing(true);
            SetElement(true);
            SetLight(true, null);
            SetHeat(true);
            ChangeBeauty(-10);
            View.FireRemove();
        }

        public void CutRemove()
        {
            // && binds tighter than ||, so the stump path runs while the world is loading, or when
            // growth is over 50 and a harvested texture exists. Otherwise the plant is removed
            // outright.
            if(WorldMgr.Instance.IsLoading || GrowProgress > 50 && !string.IsNullOrEmpty(def.Plant.HarvestedTexPath))
            {
                PlantState = g_emPlantState.HarvestedDie;
                UpdateTex();
                if(View != null)
                {
                    View.MainSpr.sortingLayerName = "PlantLow";
                    View.ShowGlow(true);
                    View.TrunOffLight();
                }
                // A stump keeps its cell with zeroed progress and efficiency. OnStep returns early
                // for HarvestedDie, so it never grows again.
                WitherReason = g_emPlantWitherReason.None;
                GrowEfficiency = 0;
                GrowProgress = 0;
                HarvestProgress = 0;
                RemoveObstacle();
                SetLightObstacle(true);
                SetMissileObstacle(true);
                SetFogObstacle(true);
                SetLing(true);
                SetElement(true);
                SetLight(true, null);
                SetHeat(true);
            }                
            else
                ThingMgr.Instance.RemoveThing(this);
        }

        protected override void OnAfterLoad(SL_Thing data)
        {
            // Forced updates are needed because UpdateSize skips grown plants unless must is true.
            // Saved stump and burnt states are then re-applied to the view.
            UpdateTex(true);
            UpdateSize(true);

            if (PlantState == g_emPlantState.HarvestedDie)
                CutRemove();

            if (PlantState == g_emPlantState.FireDie)
                FireRemove();

            ShowRoof();
        }

        /// <summary>
        /// A fire death of a tall plant that is not already a stump becomes a burnt plant in place
        /// instead of the base death. Fire deaths of any plant kind can also spawn an item by
        /// chance.
        /// </summary>
        protected override void OnDeath(g_emDamageSource source)
        {
            //火死亡的高立植物转换效果
            int curkey = Key;
            if (source == g_emDamageSource.Fire && def.Plant.Kind == g_emPlantKind.HighPlant && PlantState != g_emPlantState.HarvestedDie)
            {
                //被砍掉的不用这个效果
                FireRemove();
            }
            else
                base.OnDeath(source);

            //火死亡的树木转换物体掉落
            if (source == g_emDamageSource.Fire && def.Flammability != null && !string.IsNullOrEmpty(def.Flammability.FlameSpawnThingDef))
            {
                //几率检查
                if (World.RandomRate(def.Flammability.FlameSpawnChance))
                {
                    // Drops at curkey, the cell read before the death handling ran.
                    var it = ItemRandomMachine.RandomItem(def.Flammability.FlameSpawnThingDef, null, 0, 12);
                    if (it != null)
                        map.DropItem(it, curkey);
                }
            }
        }

        /// <summary>
        /// Drops fruit-like items scaled by growth. It first triggers any linked map story, even
        /// when it then drops nothing.
        /// </summary>
        public List<ItemThing> DoDrop(Npc npc, bool needcarry = true, float addfix = 1f)
        {
            if (def.Harvest == null)
                return null;

            if(!string.IsNullOrEmpty(def.Harvest.LinkStory))
            {
                MapStoryMgr.Instance.TriggerStorySelection(def.Harvest.LinkStory, npc, "_InMap");
            }

            //小于 6的不产出果实
            if (GrowProgress <= 6)
                return null;

            // Ling left after the harvest share, times 0.8. For example, LingV 100 with harvest
            // value 0.5 gives (100 - 33.5) × 0.8 = 53.2.
            float msx = (LingV - LingV * 0.67f * GetHarvestValue()) * 0.8f;//剩余灵气x80% 转化为模式效果

            // Growth fraction scales the drop amount, for example 60 → 0.6. Progress of 6 or less
            // was rejected above.
            float fix = GrowProgress / 100f;

            if (GlowPlant && def.Harvest.HighDropItems != null)
                map.DropItems(def.Harvest.HighDropItems, npc, Key, fix * addfix, needcarry, needcarry, msx);

            if (def.Harvest.DropItems == null)
                return null;

            // Burnt plants yield half of the normal drop list. The high-grade list above has
            // already been dropped at full scale.
            if (PlantState == g_emPlantState.FireDie)
                addfix *= 0.5f;

            EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
            AddLing(-msx);
            return map.DropItems(def.Harvest.DropItems, npc, Key, fix * addfix, needcarry, needcarry, msx);
        }

        public override void OnInit(ThingDef def, bool load = false)
        {
            // Plants without plant data or with GrowAble ≤ 0 never grow. New ones start fully ripe
            // and GetHarvestValue always gives them 1.
            GrowDisable = (def.Plant == null || def.GrowAble <= 0);
            if (!GrowDisable)
            {
                // Rate per unit of dt that reaches 100 in days*600 units. For example, GrowDays 2
                // gives 100/1200 ≈ 0.083 at efficiency 1.
                if(def.Plant.HarvestDays > 0)
                    m_fHarvestValue = 100f / (def.Plant.HarvestDays * 600f);

                if (def.Plant.GrowDays > 0)
                    m_fGrowValue = 100f / (def.Plant.GrowDays * 600f);

                // When loading, the saved values restored by OnLoadSaveData are kept. New plants
                // start at growth 5, resting, in the Growing state.
                if (!load)
                {
                    HarvestProgress = 0;
                    GrowProgress = 5;
                    IsRest = true;

                    PlantState = g_emPlantState.Growing;
                }
            }
            else
            {
                if(!load)
                {
                    m_bGrowUp = true;
                    PlantState = g_emPlantState.Riped;
                    HarvestProgress = 100;
                    GrowProgress = 100;
                }
            }

            if(!load && !GrowDisable)
            {
                // Lifespan is only set for new growable plants. Loaded plants keep the saved
                // countdown.
                if(def.Plant.LifespanFraction > 0)
                {
                    //寿命计算
                    m_fLifespan = def.Plant.LifespanFraction * 600f;
                }
            }
        }

        protected override void OnPickUp()
        {
            //清除可能占有了位置的属性
            if(def.Plant.CanMakeRoom > 0)
                map.CheckRoom(Key);

            // Before this, a plant def that can make a room has its cell rechecked by the map.
            if (View != null)
                View.PickUp();
        }


        //更新类似矿物的阴影表现
        public void UpdateMineShadow()
        {
            // Tile-drawn plants only. The tile is hidden (-1) when every neighbour cell holds a
            // mine-kind plant, and shown with TileID otherwise.
            if (def.TileID == 0)
                return;

            //更新自己阴影
            var lis = GridMgr.Inst.GetNeighbor(Key);
            int total = 0;
            for(int i = 0 ; i < lis.Count ; ++i)
            {
                int key = lis[i];
                var th = map.Things.GetThingAtGrid(key, g_emThingType.Plant) as PlantThing;
                if(th != null && th.def.Plant.Kind == g_emPlantKind.Mine)
                {
                    ++total;
                }
            }

            if(total *1f/ lis.Count == 1)
                MapRender.Instance.SetTileData(g_emTileMapType.PlantBuilding, Key, 0, -1);
            else
                MapRender.Instance.SetTileData(g_emTileMapType.PlantBuilding, Key, 0, def.TileID);
        }

        //获取落叶类植物的季节衰退性
        float CheckSessonOffset()
        {
            // Non-deciduous plants get 0. Otherwise the weather value, clamped by Lerp to 0..1,
            // maps 30 down to -80, so the offset turns negative once it passes 30/110 ≈ 0.27.
            if (def.Plant.DeciduousLeafInAutumn == 0)
                return 0;

            float v = world.Weather.GetAutumnWitherValue();

            return Mathf.Lerp(30, -80, v);
        }


        public void WitherHide()
        {
            // Hide state makes IsHide true and clears the sprite in UpdateTex. Clearing m_bGrowUp
            // and pending commands on the plant leaves a hidden husk that DoReproduce may replace.
            PlantState = g_emPlantState.Hide;
            m_bGrowUp = false;
            CommandMgr.Instance.RemoveCommandByThing(this);
            UpdateTex();
        }

        void UpdateElement(int old)
        {
            // On a level change, SetElement is called with true and the old level's 0.1 share,
            // then with false and the new level's share. For example, 7 → 8 passes 0.7 then 0.8.
            if(old != GrowProgresLevel)
            {
                SetElement(true, old * 0.1f);
                SetElement(false, GrowProgresLevel * 0.1f);
            }
        }

        protected override void OnStep(float dt)
        {
            // Nothing runs while the plant is not on the ground, cannot grow, or is a stump.
            if (!AtG || GrowDisable || PlantState == g_emPlantState.HarvestedDie)
                return;

            int oldlevel = GrowProgresLevel;


            //野火燃烧期间
            if(PlantState == g_emPlantState.FireDie)
            {
                // Burnt plants only roll a 0.001 rate each step. In spring a success replaces the
                // plant with a fresh one of the same def at the same cell, so Key is cached before
                // removal.
                if(World.RandomRate(0.001f))
                {
                    //到这里开始自动替换
                    if(world.Weather.GetSeason() == g_emSeason.Spring)
                    {
                        int key = Key;
                        ThingMgr.Instance.RemoveThing(this);
                        ThingMgr.Instance.AddPlantThing(key, def.Name, map);
                    }
                        
                }
                return;
            }


            if(GrowAddKeep > 0)
            {
                GrowAddKeep -= dt;
                if(GrowAddKeep <= 0)
                {
                    GrowAddKeep = 0;
                    GrowAddP = 0;
                }
            }

            g_emPlantState oldstate = PlantState;

            // Only a positive lifespan counts down. A zero lifespan means no age limit.
            if (m_fLifespan > 0)
            {
                m_fLifespan -= dt;
                if (m_fLifespan <= 0)
                {
                    m_bGoingDie = true;
                }
            }

            bool change_tex = false;


            //判定各种环境适应系数
            float tmpoffset = CheckTemperatureOffset();
            // Offsets: temperature is the distance outside the range, ling is -50 or 0..80,
            // fertility is -50 or the raw value, light is 0..20, and the season offset is 30 down
            // to -80.
            float lingoffset = CheckLingOffset();
            float feroffset = CheckFertilityOffset();
            float lightoffset = CheckLightOffset();
            float sessionoffset = CheckSessonOffset();

            // Reset each step. It is rebuilt as flags only in the wither branch.
            WitherReason = g_emPlantWitherReason.None;

            // Any growth bonus overrides all wither conditions. Otherwise a temperature more than
            // 3 outside the range, a ling or fertility shortfall, or a negative season offset for
            // witherable plants starts withering.
            if (GrowAddP <= 0 && (tmpoffset > 3 || lingoffset < 0 || feroffset < 0 || def.Plant.WitherAble > 0 && sessionoffset < 0))
            {
                // A plant still in the Growing state skips the whole step under these conditions,
                // neither withering nor growing.
                if (PlantState == g_emPlantState.Growing)
                    return;

                if (def.Plant.WitherAble > 0)
                    PlantState = g_emPlantState.Wither;

                //三个都有情况大幅降低耐寒能力
                bool all = true;

                // all ends true only when ling and fertility are fine and the season offset caused
                // the wither. Only that case may hide the plant instead of removing it.
                if (tmpoffset > 3)
                    WitherReason |= g_emPlantWitherReason.Temp;

                if (lingoffset < 0)
                {
                    WitherReason |= g_emPlantWitherReason.Ling;
                    all = false;
                }

                if (feroffset < 0)
                {
                    WitherReason |= g_emPlantWitherReason.Fertility;
                    all = false;
                }

                if (sessionoffset < 0 && def.Plant.WitherAble > 0)
                {
                    WitherReason |= g_emPlantWitherReason.Sesson;
                }
                else
                {
                    all = false;
                }

                if (def.Plant.WitherAble > 0)
                {
                    // Wither amount per step. For example, a growth rate of 0.083, temperature
                    // offset 5 and ling -50 give 0.083 × 55 / 5 ≈ 0.92 per unit of dt.
                    float sum = m_fGrowValue * (tmpoffset - Mathf.Min(lingoffset, feroffset, sessionoffset)) / 5f * dt;

                    //注意，收获类型的植物走的是收获植物的进度，非收获类型的植物走的是成长进度
                    if (m_fHarvestValue > 0)
                    {
                        // Harvest-type plants lose ripening at twice the rate and keep their
                        // growth. If HarvestProgress is already 0, nothing more is lost.
                        if (HarvestProgress > 0)
                        {
                            var old = GetHarvestValue();
                            // change_tex marks the moment the harvest value drops to zero, so the
                            // ripe sprite is swapped back.
                            HarvestProgress = Mathf.Clamp(HarvestProgress - sum * 2, 0, 100);

                            //由有变没有更新纹理
                            if (old > 0 && GetHarvestValue() == 0)
                                change_tex = true;
                        }
                    }
                    else if (GrowProgress > 0)
                    {
                        // Losing growth sets the plant back to not grown, so UpdateSize rescales
                        // it and later steps grow it again.
                        m_bGrowUp = false;

                        GrowProgress -= sum;

                        if (GrowProgress <= 0)
                        {
                            GrowProgress = 0;
                            // Plants with NoDisappear are held just above zero. Otherwise a plant
                            // at zero dies only if it is past its lifespan, short of ling, or has
                            // WitherDestroy set; in other cases it stays at 0.
                            if (def.Plant.NoDisappear > 0)
                            {
                                GrowProgress = 0.01f;
                                return;
                            }
                            else if (m_bGoingDie || lingoffset < 0 || def.Plant.WitherDestroy > 0)
                            {
                                //枯死需要随机剔除
                                if (all && World.RandomRate(0.5f))
                                {
                                    // Half of the season-only deaths hide the plant instead of
                                    // removing it.
                                    WitherHide();
                                }
                                else
                                    ThingMgr.Instance.RemoveThing(this);
                                return;
                            }
                        }

                        //植物死亡发光
                        UpdateElement(oldlevel);
                        UpdateSize();
                    }
                    else
                    {
                        // A non-harvest plant that was already at zero growth is removed.
                        ThingMgr.Instance.RemoveThing(this);
                    }

                    // Withering ends the step here, so the rest, growth and reproduction logic
                    // below is skipped.
                    if (PlantState != oldstate || change_tex)
                        UpdateTex();

                    return;
                }
            }//End For wither

            // Rest hours stop growth unless a growth bonus is still active.
            if(CheckRestTime())
            {
                //休眠处理
                if(GrowAddKeep <= 0)
                {
                    IsRest = true;
                    return;
                }
            }



            IsRest = false;

            //植物生长效果叠加计算
            //1.温度影响
            //2.灵气充盈度影响
            //3.肥沃影响
            //4. 光照影响
            if(GrowAddP <= 0 && (tmpoffset > 3 || lingoffset < 0 || feroffset < 0 || def.Plant.WitherAble > 0 && sessionoffset < 0))
            {
                // This test is the same as the wither test. It is reached when the plant is in the
                // Growing state or cannot wither, and it gives zero efficiency.
                GrowEfficiency = 0;
            }
            else
                GrowEfficiency = Mathf.Max((1f - tmpoffset * 0.33f) * feroffset * (1 + lingoffset * 0.01f) * (1 + lightoffset * 0.01f), 0.1f) * (1f + GrowAddP);

            // Example: temperature offset 0, fertility 1, ling 40 and light 10 give 1 × 1 × 1.4 ×
            // 1.1 = 1.54, floored at 0.1 and times (1 + GrowAddP). A fertility of 0 still gets the
            // 0.1 floor.
            if (GrowEfficiency < 0)
                GrowEfficiency = 0;

            // The current game-event driver scales every plant's efficiency, for example +0.5
            // gives ×1.5.
            GrowEfficiency *= (1 + GameEventMgr.Instance.GetCurDriver().GrowAddp);


            //生命周期未结束
            if((int)def.Plant.Kind < 3 && Hp < MaxHp)
            {
                // Plant kinds whose numeric value is below 3 heal 0.1 per unit of dt while
                // damaged, and they neither grow nor ripen until Hp is full.
                Hp += 0.1f * dt;

                if (Hp >= MaxHp)
                    View.FireRest();
            }
            else if(m_bGrowUp)
            {
                // Grown plants ripen at the harvest rate times efficiency. Plants with no harvest
                // rate simply sit in Riped.
                if (m_fHarvestValue > 0 && HarvestProgress <= 100)
                {
                    PlantState = g_emPlantState.Riping;
                    HarvestProgress = Mathf.Min(100, HarvestProgress + m_fHarvestValue * GrowEfficiency * dt);
                    if(HarvestProgress == 100)
                    {
                        PlantState = g_emPlantState.Riped;
                        // The reproduction timer starts only once, at half the growth time. For
                        // example, GrowDays 2 gives 600.
                        if (m_fReproduceTime == 0)
                            m_fReproduceTime = def.Plant.GrowDays * 600f * 0.5f;
                    }
                }
                else
                {
                    PlantState = g_emPlantState.Riped;
                }
                    
            }
            else
            {
                // Ungrown plants advance toward 100. Reaching it sets m_bGrowUp, so ripening
                // starts next step.
                if(GrowProgress <= 100)
                {
                    PlantState = g_emPlantState.Growing;
                    GrowProgress = Mathf.Min(100, GrowProgress + m_fGrowValue * GrowEfficiency * dt);
                    if (GrowProgress == 100)
                    {
                        PlantState = g_emPlantState.Riping;
                        m_bGrowUp = true;
                    }
                    UpdateElement(oldlevel);
                }
                else
                    PlantState = g_emPlantState.Growing;
            }

            UpdateSize();

            if (PlantState != oldstate || change_tex)
                UpdateTex();

            // Only ripe plants with a reproduce radius count down, and the countdown runs twice as
            // fast in spring.
            if(m_fReproduceTime > 0 && PlantState == g_emPlantState.Riped &&  def.Plant.ReproduceRadius > 0)
            {
                m_fReproduceTime -= dt * (world.Weather.GetSeason() == g_emSeason.Spring ? 2f : 1f);
                if(m_fReproduceTime <= 0)
                {
                    m_fReproduceTime = def.Plant.GrowDays * 600f * 0.5f;
                    // The chance is the biome's PlantReproduce as a percentage. For example, 0.3
                    // succeeds when the roll is under 30. The timer resets whether or not the roll
                    // succeeds.
                    if(World.RandomRange(0, 100) < map.Biomedef.PlantReproduce * 100)
                    {
                        DoReproduce();
                    }      
                }
            }
        }

        //繁殖
        void DoReproduce()
        {
            //随机获取一个目标地块
            int key = map.Terrain.RandomTerrain(Key, null, false, 1, def.Plant.ReproduceRadius);
            // Picks a cell within ReproduceRadius. It gives up on an invalid key, missing terrain,
            // wrong place kind or tag, or zero fertility.
            if (!GridMgr.Inst.KeyVaild(key))
                return ;

            var td = map.Terrain.GetTerrain(key);
            if (td == null)
                return ;

            if(!td.CheckVaild(def.Plant.SowPlaceKind) || td.Fertility <= 0 || !td.TagData.CheckTagString(def.Plant.SowPlaceTag))
                return;

            // A dead or hidden plant in the target cell is replaced. A living one blocks the new
            // plant.
            var th = map.Things.GetThingAtGrid(key, g_emThingType.Plant) as PlantThing;
            if (th != null)
            {
                if (!th.IsAlive || th.IsHide)
                    ThingMgr.Instance.RemoveThing(th);
                else
                    return;
            }

            ThingMgr.Instance.AddPlantThing(key, def.Name, map);

        }

        float CheckLingOffset()
        {
            // Example: LingMin 10, LingMax 50 and ling 30 give Lerp(0, 80, 0.5) = 40. Values above
            // LingMax clamp to 80.
            float v = map.GetLing(Key);
            if (v < def.Plant.LingMin)
                return -50;

            return Mathf.Lerp(0, 80, (v - def.Plant.LingMin) / (def.Plant.LingMax - def.Plant.LingMin));
        }

        float CheckFertilityOffset()
        {
            // Fertility below the minimum gives -50. Otherwise the raw fertility is used directly
            // as a growth multiplier.
            float v = map.GetFertility(Key);
            if (v < def.Plant.FertilityMin)
                return -50;

            return v;
        }

        float CheckTemperatureOffset()
        {
            // Example: TempMin 5 at temperature 1 gives 4. This exceeds 3, so it triggers
            // withering and reduces efficiency by 4 × 0.33.
            float v = map.GetTemperature(Key);
            if (v < def.Plant.TempMin)
                return def.Plant.TempMin - v;

            if (v > def.Plant.TempMax)
                return v - def.Plant.TempMax;

            return 0;
        }

        float CheckLightOffset()
        {
            float v = map.GetLight(Key);

            // Light between GrowGlowMin and GrowGlowMax maps to a 0..20 bonus, clamped at both
            // ends.
            return Mathf.Lerp(0, 20, (v - def.Plant.GrowGlowMin) / (def.Plant.GrowGlowMax - def.Plant.GrowGlowMin)); ;
        }

        bool CheckRestTime()
        {
            // Either bound set to 0 is ignored. For example, RestBegin 20 and RestEnd 5 make hours
            // 22 and 3 count as rest, but hour 12 does not.
            if (def.Plant.RestBegin > 0 && world.DayHour >= def.Plant.RestBegin)
                return true;

            if (def.Plant.RestEnd > 0 && world.DayHour <= def.Plant.RestEnd)
                return true;

            return false;
        }

        //更新纹理状态
        public void UpdateTex(bool must = false)
        {
            // Chooses the ripe sprite only while the harvest value is positive, the harvested
            // sprite for stumps, and otherwise def.TexPath. Hidden plants clear the sprite and
            // cache.
            if (View == null)
                return;

            string tex = null;
            switch(PlantState)
            {
                case g_emPlantState.Riped:
                    if(GetHarvestValue() > 0)
                        tex = def.Plant.RipedTexPath;
                    break;
                case g_emPlantState.HarvestedDie:
                    tex = def.Plant.HarvestedTexPath;
                    break;
                case g_emPlantState.Wither:
                    if (GetHarvestValue() > 0)
                        tex = def.Plant.RipedTexPath;
                    break;
                case g_emPlantState.Hide:
                    View.ChangeMainSpr(null);
                    lasttex = null;
                    return;
            }

            if(string.IsNullOrEmpty(tex))
                tex = def.TexPath;

            // The cached path avoids re-sending the same sprite. must forces a refresh after load
            // or room changes.
            if(!must && tex == lasttex)
            {
                return;
            }

            View.ChangeMainSpr(tex);
            lasttex = tex;
        }

        public void UpdateSize(bool must = false)
        {
            // Grown plants keep their size unless they are withering or the caller forces it.
            if (View == null || (m_bGrowUp && PlantState != g_emPlantState.Wither && !must))
                return;

            // Example: VisualSizeMin 0.5, VisualSizeMax 1.5 at GrowProgress 50 gives scale 1.0.
            // The shadow is recast at the new size.
            View.SetScale(Mathf.Lerp(def.Plant.VisualSizeMin, def.Plant.VisualSizeMax, GrowProgress/100f));
            if(def.CastShadow > 0)
            {
                CastOrCleanShadow();
            }
        }

        public override void OnDraw(bool frist)
        {
            //绘制自身
            if(Key > 0)
            {
                // Tile-drawn plants write their tile, plus top and edge layers for mines, and also
                // get a view. Sprite-drawn plants then reuse that view instead of making a second
                // one.
                if(def.TileID != 0)
                {
                    MapRender.Instance.SetTileData(g_emTileMapType.PlantBuilding, Key, LastRenderKey, def.TileID);
                    if(def.Plant.Kind == g_emPlantKind.Mine)
                    {
                        MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingTop, Key, LastRenderKey, def.TileID);
                        //这个是作用顶部的的边界的，更加均匀好看
                        MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingEdge, Key, LastRenderKey, -39);
                    }
                        

                    if(def.Color != Color.white)
                    {
                        MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuilding, Key, LastRenderKey, def.Color);

                        if(def.Plant.Kind == g_emPlantKind.Mine)
                        {
                            MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Key, LastRenderKey, def.Color);
                        }
                    }



                    //需要调节使用
                    string modelpath = "Plant/PlantTemplate";
                    var obj = ResourceLoader.Inst.NewGameObject(modelpath);
                    obj.transform.SetParent(MapRender.Instance.ThingRoot.transform);
                    View = obj.GetComponent<PlantView>();

                    View.Init(this);
                }

                //默认图形
                if(!string.IsNullOrEmpty(def.TexPath))
                {
                    // The sprite layer depends on plant kind, so tall and low plants sort
                    // differently.
                    if(View == null)
                    {
                        string modelpath = "Plant/PlantTemplate";
                        var obj = ResourceLoader.Inst.NewGameObject(modelpath);
                        obj.transform.SetParent(MapRender.Instance.ThingRoot.transform);
                        View = obj.GetComponent<PlantView>();

                        View.Init(this);

                        //方便Scene视图调试用的
                        obj.hideFlags = HideFlags.DontSave;

                        if (def.Color != Color.white)
                            View.ChangeMainSprColor(def.Color);

                        if (def.Plant.Kind == g_emPlantKind.HighPlant)
                            View.MainSpr.sortingLayerName = "PlantHigh";

                        if (def.Plant.Kind == g_emPlantKind.LowPlant)
                            View.MainSpr.sortingLayerName = "PlantLow";
                    }


                    // After creation or reuse, size, sprite and position are refreshed, and the
                    // glow is shown.
                    UpdateSize();
                    UpdateTex();
                    View.SetPostion(Pos);

                    View.ShowGlow();
                }
            }
        }

        protected override void OnEnterRoom(AreaRoom room)
        {
            // Forced texture refresh on entering or leaving a room.
            UpdateTex(true);
        }

        protected override void OnLeaveRoom()
        {
            //离开房间更新图像
            UpdateTex(true);
        }

        public override void OnClearDraw()
        {
            // Undoes OnDraw: resets the tile layers and their colour, and destroys the view so
            // later UpdateTex calls do nothing.
            if (Key > 0)
            {
                if(def.TileID != 0)
                {
                    MapRender.Instance.SetTileData(g_emTileMapType.PlantBuilding, Key, LastRenderKey, 0);
                    MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuilding, Key, 0, Color.white);

                    if (def.Plant.Kind == g_emPlantKind.Mine)
                    {
                        MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingTop, Key, LastRenderKey, 0);
                        MapRender.Instance.SetTileData(g_emTileMapType.PlantBuildingEdge, Key, LastRenderKey, 0);
                        MapRender.Instance.SetTileColor(g_emTileMapType.PlantBuildingTop, Key, 0, Color.white);
                    }
                }                

                if (View != null)
                {
                    ResourceLoader.Destroy(View.gameObject);
                    View = null;
                }
            }
        }

        protected override void OnPutToGround()
        {
            // A plant placed on a plant-area space is put into it. If that space already holds
            // something, this plant is removed.
            if(SpaceThing == null)
            {
                SpaceThing space = map.Things.GetThingAtGrid(Key, g_emThingType.Space) as SpaceThing;
                if(space != null && space.ParentArea.def.IsPlant > 0)
                {
                    if(space.CurThing != null)
                    {
                        //已经有物体了无法放进去，清除之
                        ThingMgr.Instance.RemoveThing(this);
                    }
                    else
                        space.PutInThing(this);
                }
            }
        }

        public override void CastOrCleanShadow(bool clean = false)
        {
            // Shadow cells come from the current obstacle keys, or from the last recorded keys
            // when cleaning. With no keys, only the plant's own cell is used.
            var keys = GetObstacle();

            if (clean)
                keys = m_lisLastObstacle;

            //清除自己的作用
            Vector2 size = def.ShadowSize * Mathf.Lerp(def.Plant.VisualSizeMin, def.Plant.VisualSizeMax, GrowProgress / 100f);

            if (keys == null || keys.Count == 0)
            {
                if (!clean)
                    MapRender.Instance.Shadow.AddGridShadow(Key, ID, size.x, size.y);
                else
                    MapRender.Instance.Shadow.RemoveGridShadow(Key, ID);
            }
            else
            {
                for (int i = 0; i < keys.Count; ++i)
                {
                    if (!clean)
                        MapRender.Instance.Shadow.AddGridShadow(keys[i], ID, size.x, size.y);
                    else
                        MapRender.Instance.Shadow.RemoveGridShadow(keys[i], ID);
                }
            }
        }


        public override string GetDebugLog()
        {
            // State, rest flag, both progress values and efficiency appended for debugging.
            return base.GetDebugLog() + string.Format("\nState:{0} Rest:{4} HarvestProgress:{1} GrowProgress:{2} GrowFx:{3}", PlantState, HarvestProgress, GrowProgress, GrowEfficiency, IsRest);
        }
    }
}
