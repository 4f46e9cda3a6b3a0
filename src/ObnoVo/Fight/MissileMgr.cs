#if SERVER
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo.Fight
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MissileBase
    {
        [JsonProperty]
        public int Id;
        [JsonProperty]
        public bool IsVaild=true;
        [JsonProperty]
        public string Skill;

        [JsonProperty]
        public int Caster;
        [JsonProperty]
        public float Ps;
        [JsonProperty]
        public float Speed;

        [JsonProperty]
        public int TKey;
        [JsonProperty]
        public int TThing;

        /// <summary>
        /// Begin Pos
        /// </summary>
        [JsonProperty]
        public float[] BPos;

        [JsonProperty]
        public int FId=0;

        private FightSkillDef Skilldef;
        private GameObject missile;
        private Bezier bezier;
        public MissileBase()
        {
        }
        public MissileBase(int id, FightSkillDef skilldef, Thing caster, int tkey = 0, int tthing = 0, int fid = 0)
        {
            Id = id;
            Skill = skilldef.Name;
            Caster = caster.ID;
            TKey = tkey;
            TThing = tthing;
            BPos = new float[] { caster.ViewPos.x, caster.ViewPos.y };
            Skilldef = skilldef;
            Vector3 T = GridMgr.Inst.Grid2Postion(tkey);
            if (tkey==0)
            {
                if (TThing>0)
                {
                    Thing t = ThingMgr.Instance.FindThingByID(TThing);
                    if (t != null)
                    {
                        T = t.ViewHitPos;
                    }
                }
                if (fid>0)
                {
                    FabaoBase fb = FightMgr.Instance.FabaoMgr.GetFaBao(fid);
                    if (fb != null)
                    {
                        T = fb.FB_TargetPos;
                        TKey = GridMgr.Inst.Postion2Key(T);
                    }
                    FId = fid;
                }
            }
            if (T!=Vector3.zero)
            {
                float dis = Vector3.Distance(T, caster.ViewPos);
                float tk = dis / 14f;
                Speed = 1 / tk;
            }
            else
            {
                Speed = 5;
            }
            

        }
        public void Step(float dt)
        {
            if (Skilldef == null)
            {
                Skilldef = FightMgr.Instance.GetSkillDef(Skill);
            }
            UpdateBezier();
            Ps = Mathf.Min(Ps + Speed * dt,1);
            UndateView();
            if (Ps >= 1)
            {
                HitPoint();
            }
        }
        void UpdateBezier()
        {
            if (TThing==0)
            {
                if (bezier == null)
                {
                    bezier = new Bezier(new Vector3(BPos[0], BPos[1], 0), new Vector3(Skilldef.Missile.p1, Skilldef.Missile.p2, 0),
                        new Vector3(Skilldef.Missile.p3, Skilldef.Missile.p4, 0), GridMgr.Inst.Grid2Postion(TKey));
                }
            }
            else
            {
                Thing t = ThingMgr.Instance.FindThingByID(TThing);
                if (t != null)
                {
                    if (bezier == null)
                    {
                        bezier = new Bezier(new Vector3(BPos[0], BPos[1], 0), new Vector3(Skilldef.Missile.p1, Skilldef.Missile.p2, 0),
                        new Vector3(Skilldef.Missile.p3, Skilldef.Missile.p4, 0), t.ViewPos);
                    }
                    else
                    {
                        bezier.p3 = t.ViewPos;
                    }
                }
                else if (bezier == null)
                {
                    bezier = new Bezier(new Vector3(BPos[0], BPos[1], 0), new Vector3(Skilldef.Missile.p1, Skilldef.Missile.p2, 0),
                        new Vector3(Skilldef.Missile.p3, Skilldef.Missile.p4, 0), GridMgr.Inst.Grid2Postion(TKey));
                }
            }
        }
        public void UndateView()
        {
            if (missile==null)
            {
                missile = EffectPool.Instance.GetEffect(Skilldef.MissileEffect, bezier.GetPointAtTime(Ps));
            }
            Vector3 realpos = bezier.GetPointAtTime(Ps);
            Face2Pos(realpos);
            missile.transform.position = realpos;
        }

        public void Face2Pos(Vector3 pos)
        {
            pos.z = missile.transform.position.z;
            Vector3 dirVec3 = (pos - missile.transform.position).normalized;
            /**
             * 计算方向
             */
            float value = Mathf.Atan2(dirVec3.y, dirVec3.x) * 180 / Mathf.PI - 90;
            missile.transform.rotation = Quaternion.Euler(0, 0, value);
        }
        void HitPoint()
        {
            IsVaild = false;
            FightDefine.SelectHelper sh = FightDefine.SelectHelpers[Skilldef.SelectType];
            if (TThing!=0)
            {
                Thing From = ThingMgr.Instance.FindThingByID(Caster);
                Thing Hit = ThingMgr.Instance.FindThingByID(TThing);
                if (Hit!=null)
                {
                    if (Skilldef.NormalAtk > 0)
                    {
                        FightMgr.Instance.MeleeDamage(Hit.FightBody, From as Npc, Skilldef);
                    }
                    else
                    {
                        int dot = 1;
                        if (Hit.ThingType == g_emThingType.Npc && !((Hit as Npc).IsDisciple))
                        {
                            dot = 5;
                        }
                        for (int i = 0; i < dot; i++)
                        {
                            FightMgr.Instance.SkillDamageApply(Hit.FightBody, From as Npc, Skilldef);
                        }
                    }
                }
                
            }
            else if (sh.Type!=g_emFightSkillTargetType.Area)
            {
                if (Skilldef.Radius > 0)
                {
                    Bomb(Skilldef.Radius);
                }
            }
            if (FId > 0)
            {
                FabaoBase fb = FightMgr.Instance.FabaoMgr.GetFaBao(FId);
                if (fb!=null)
                {
                    Npc hit = (ThingMgr.Instance.FindThingByID(Caster) as Npc);
                    float value = Skilldef.Value * (hit != null && hit.ThingType == g_emThingType.Npc
                        ? (1 + hit.GetProperty("NpcFight_SpellPowerAddP")) : 1);
                    if (fb.IsJieCloud)
                    {
                        value *= 1;
                    }
                    fb.AddLing(-value);
                }
                
            }

            if (Skilldef.BombEffect > 0)
            {
                GameObject go = EffectPool.Instance.GetEffect(Skilldef.BombEffect,bezier.GetPointAtTime(1),5);
            }
        }
        void Bomb(float r = 0)
        {
            if (r > 0)
            {
                List<FightBody> fbs = FightMgr.Instance.GetFightBodyByRadius((Skilldef.TargetCamp == g_emFightSkillTargetTeam.Enemy) == (ThingMgr.Instance.FindThingByID(Caster)?.Camp == g_emFightCamp.Enemy) ? g_emFightCamp.Player : g_emFightCamp.Enemy, bezier.GetPointAtTime(1), r);
                Thing caster = ThingMgr.Instance.FindThingByID(Caster);
                if (caster!=null)
                {
                    foreach (var item in fbs)
                    {
                        if (item.BindThing == null) continue;

                        if (Skilldef.NormalAtk > 0)
                        {
                            FightMgr.Instance.MeleeDamage(item, caster as Npc, Skilldef);
                        }
                        else
                        {
                            FightMgr.Instance.SkillDamageApply(item, caster as Npc, Skilldef);
                        }

                    }
                }
                
            }
        }
        
        public void Destroy()
        {
            ResourceLoader.Inst.Recycle(missile);
            missile = null;
        }
    }
    public class MissileMgr 
    {
        int MID = 1;
        Dictionary<int, MissileBase> m_mapMissiles = new Dictionary<int, MissileBase>();


        List<int> removelist = new List<int>();
        public MissileMgr()
        {
            
        }

        public void Init()
        {
           
        }

        public void Save(SL_GAME data)
        {
            data.Missile = new SL_MISSILE();
            data.Missile.Missiles = m_mapMissiles;
            data.Missile.ID = MID;
        }

        public System.Collections.IEnumerator Load(SL_GAME data)
        {
            if (data.Missile!=null)
            {
                m_mapMissiles = data.Missile.Missiles;
                MID = data.Missile.ID;
            }
            yield break;
        }

        public void AfterLoad(SL_GAME data)
        {
        }

        public void Step(float dt)
        {
            foreach (var item in m_mapMissiles)
            {
                MissileBase m = item.Value;
                if (!m.IsVaild)
                {
                    removelist.Add(item.Key);
                        continue;
                }
                item.Value.Step(dt);
            }
            foreach (var item in removelist)
            {
                if (m_mapMissiles.ContainsKey(item))
                {
                    m_mapMissiles[item].Destroy();
                    m_mapMissiles.Remove(item);
                }
            }
            removelist.Clear();
        }

        public MissileBase CreateMissile(FightSkillDef skilldef, Thing caster, int tkey = 0, int tthing = 0, int fid = 0)
        {
            MissileBase m = new MissileBase(MID++, skilldef, caster, tkey, tthing, fid);
            m_mapMissiles.Add(m.Id, m);
            return m;
        }

        public void Destroy()
        {
        }
    }
}
#endif
