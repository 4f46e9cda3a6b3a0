/*
 * Owns every fabao object in a fight, keyed by id, along with a per-camp index of ids. The create
 * methods take an id from the counter MID unless a positive id is given (the load path), and
 * register the fabao in both maps. Step advances valid fabaos, then removes invalid ones from both
 * maps and destroys them; removal waits for the list because a Dictionary cannot change while it
 * is being enumerated. Save writes only valid fabaos plus MID. Load restores MID, and AfterLoad
 * rebuilds the objects once things can be found by id.
 */
using System.Collections.Generic;
using ObnoVo;
using ObnoVo.SaveLoad;

namespace ObnoVo.Fight
{
    public class FabaoMgr
    {

        /// <summary>
        /// Next id to hand out. It starts at 1 so ids stay positive, which lets Save store a fabao
        /// target as a negative id and treat 0 as no target.
        /// </summary>
        int MID = 1;
        Dictionary<int, FabaoBase> m_mapFabaos = new Dictionary<int, FabaoBase>();

        /// <summary>
        /// Jie clouds are always filed under Enemy whatever the owner's camp is, and Step removes
        /// them under the same rule.
        /// </summary>
        Dictionary<g_emFightCamp, List<int>> m_mapCamp2Fabaos = new Dictionary<g_emFightCamp, List<int>>();
        /// <summary>
        /// Buffer reused each Step for ids to remove after enumeration.
        /// </summary>
        List<int> removelist = new List<int>();

        public FabaoMgr()
        {

        }

        public void Init()
        {


        }



        public void Save(SL_GAME data)
        {
            data.Fabao = new SL_FABAOS();

            foreach (var kv in m_mapFabaos)
            {
                if (!kv.Value.IsVaild)
                {
                    continue;
                }
                SL_FABAOS.SL_FABAO dt = new SL_FABAOS.SL_FABAO();
                dt.ID = kv.Key;
                // The third slot holds Height, not a z position; AfterLoad sets z to 0 and reads
                // Height back from index 2.
                dt.Pos = new float[3] { kv.Value.Pos.x, kv.Value.Pos.y, kv.Value.Height };
                dt.Owner = kv.Value.Owner.ID;
                dt.Item = kv.Value.FromItem.ID;
                dt.State = kv.Value.State;
                dt.Mode = kv.Value.Mode;

                dt.Cloud = kv.Value.CloudDamage;
                // A FightBody target is saved as its bound thing's id (positive), and a fabao
                // target as the negated fabao id.
                if (kv.Value.Target != null)
                {
                    if (kv.Value.Target.FB_Type == g_emFaBaoTargetType.FightBody)
                    {
                        dt.Target = (kv.Value.Target as FightBody).BindThing.ID;
                    }
                    else
                    {
                        dt.Target = -(kv.Value.Target as FabaoBase).ID;
                    }
                }
                data.Fabao.Fabaos.Add(dt);
            }

            data.Fabao.MID = MID;
        }

        /// <summary>
        /// Only MID is restored here. The fabao objects are rebuilt in AfterLoad, since they need
        /// the loaded items and owners.
        /// </summary>
        public System.Collections.IEnumerator Load(SL_GAME data)
        {
            if (data.Fabao != null)
            {
                MID = data.Fabao.MID;
            }
            yield break;
        }



        public void AfterLoad(SL_GAME data)
        {
            // Uses two passes: the first creates every fabao under its saved id, and the second
            // resolves targets, because a target fabao may come later in the list.
            if (data.Fabao != null && data.Fabao.Fabaos != null)
            {
                foreach (var dt in data.Fabao.Fabaos)
                {
                    FabaoBase fb = null;
                    ItemThing item = ThingMgr.Instance.FindThingByID(dt.Item) as ItemThing;
                    // Fabaos whose item no longer exists are dropped, and the target pass skips
                    // them through the null check from GetFaBao.
                    if (item == null) continue;
                    if (dt.Mode == g_emFaBaoMode.Jie)
                    {
                        fb = CreateJieCloud(item, ThingMgr.Instance.FindThingByID(dt.Owner) as Npc, dt.ID);
                    }
                    else
                    {
                        // Passing the saved positive id keeps it and leaves MID unchanged.
                        fb = CreateFaBao(item, ThingMgr.Instance.FindThingByID(dt.Owner), dt.ID, dt.Mode);
                    }
                    fb.SetPos(new UnityEngine.Vector3(dt.Pos[0], dt.Pos[1], 0));
                    fb.Height = dt.Pos[2];
                    fb.State = dt.State;
                    fb.CloudDamage = dt.Cloud;
                }
                foreach (var dt in data.Fabao.Fabaos)
                {
                    if (dt.Target == 0) continue;
                    FabaoBase fb = GetFaBao(dt.ID);
                    if (fb == null) continue;
                    if (dt.Target > 0)
                    {
                        Thing target = ThingMgr.Instance.FindThingByID(dt.Target);
                        if (target != null) fb.SetTarget(target.FightBody);

                    }
                    else
                    {
                        // Negating dt.Target turns the saved value back into the fabao id.
                        FabaoBase target = FightMgr.Instance.FabaoMgr.GetFaBao(-dt.Target);
                        fb.SetTarget(target);
                    }
                }
            }


        }

        /// <summary>
        /// Returns null for a camp that has never had a fabao. Otherwise it returns the stored list
        /// itself, so callers see later additions and removals.
        /// </summary>
        public List<int> GetFabaosByCamp(g_emFightCamp camp)
        {
            List<int> rt = null;
            m_mapCamp2Fabaos.TryGetValue(camp, out rt);
            return rt;
        }

        public FabaoBase GetFaBao(int id)
        {
            FabaoBase fb = null;
            m_mapFabaos.TryGetValue(id, out fb);
            return fb;
        }


        public void Step(float dt)
        {
            foreach (var kv in m_mapFabaos)
            {
                FabaoBase fb = kv.Value;
                if (!fb.IsVaild)
                {
                    removelist.Add(kv.Key);
                    continue;
                }
                kv.Value.Step(dt);

            }

            foreach (int id in removelist)
            {
                // Mirrors the camp choice in the create methods: Jie clouds were filed under
                // Enemy.
                if (!m_mapFabaos[id].IsJieCloud)
                {

                    m_mapCamp2Fabaos[m_mapFabaos[id].Camp].Remove(id);
                }
                else
                {

                    m_mapCamp2Fabaos[g_emFightCamp.Enemy].Remove(id);
                }
                m_mapFabaos[id].Destroy();
                m_mapFabaos.Remove(id);
            }
            removelist.Clear();
        }

        /// <summary>
        /// An ID of 0 or less takes a new id from MID. An explicit id replaces any fabao already
        /// stored under it in m_mapFabaos, but is still added to the camp list.
        /// </summary>
        public FabaoBase CreateFaBao(ItemThing item, Thing owner, int ID = 0, g_emFaBaoMode mode = g_emFaBaoMode.None)
        {

            FabaoBase fb = new FabaoBase();
            fb.Init(ID > 0 ? ID : MID++, item, owner, mode);


            m_mapFabaos[fb.ID] = fb;

            List<int> camp = null;

            if (!m_mapCamp2Fabaos.TryGetValue(owner.Camp, out camp))
            {
                camp = new List<int>();
                m_mapCamp2Fabaos[owner.Camp] = camp;
            }

            camp.Add(fb.ID);

            return fb;
        }

        /// <summary>
        /// Like CreateFaBao, but the mode is fixed to Jie and the id is always filed under the
        /// Enemy camp.
        /// </summary>
        public FabaoBase CreateJieCloud(ItemThing item, Npc owner, int ID = 0)
        {
            FabaoBase fb = new FabaoBase();
            fb.Init(ID > 0 ? ID : MID++, item, owner, g_emFaBaoMode.Jie);

            m_mapFabaos[fb.ID] = fb;

            List<int> camp = null;

            if (!m_mapCamp2Fabaos.TryGetValue(g_emFightCamp.Enemy, out camp))
            {
                camp = new List<int>();
                m_mapCamp2Fabaos[g_emFightCamp.Enemy] = camp;
            }

            camp.Add(fb.ID);

            return fb;
        }

        public void Destroy()
        {
        }
    }
}
