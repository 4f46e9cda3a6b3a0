/*
 * Builds randomized starting NPCs for a new game, along with their relationships, clothing,
 * skills, backstories and looks. An instance keeps a fixed array of slots. Its constructor fills
 * every slot, links each NPC to the others, fires first-meet events and hands itself to the
 * generation window, which can then regenerate, add or remove single slots. The static methods do
 * the per-NPC work. _RandomNpc builds one NPC from a seed, and the static RandomNpc wraps it,
 * retrying until the age fits. Nearly every random draw goes through the shared World random seed,
 * so the call order matters: a given seed reproduces the same NPC only when the draws happen in
 * the same sequence.
 */
namespace ObnoVo{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using ObnoVo.Fight;

    /// <summary>
    /// Owns one array of generated NPCs. Each method that replaces or drops a slot also strips the
    /// old NPC out of the other NPCs' relation and favour data before removing it from ThingMgr.
    /// </summary>
    public class NpcRandomMechine
    {
        /// <summary>
        /// Slot array. An index is both an NPC's position in the generation window and the index
        /// passed to MakeRelation and RandomNpc.
        /// </summary>
        public Npc[] npcs;
        /// <summary>
        /// Stores the flag given to the constructor. The constructor forwards the same value to the
        /// window itself.
        /// </summary>
        private bool isfrist;
        #region MyRegion
        /// <summary>
        /// The steps must run in this order. All slots are filled before any relations are made,
        /// because MakeRelation reads every NPC in the list. Relations exist before the FristMeet
        /// events fire.
        /// </summary>
        public NpcRandomMechine(int count, bool frist = false)
        {
            this.isfrist = frist;
            this.npcs = new Npc[count];
            for (int i = 0; i < count; i++)
            {
                // makerelation is false here, so no relations or events are made per NPC. The
                // whole set is linked by the loops that follow.
                Npc npc = this.RandomNpc(i, false, g_emNpcSex.None, 0, false, null, null, false);
            }
            for (int j = 0; j < count; j++)
            {
                MakeRelation(j, this.npcs, true);
            }
            // Fires FristMeet for every ordered pair, including each NPC paired with itself. For 3
            // NPCs that is 9 events.
            for (int k = 0; k < count; k++)
            {
                for (int m = 0; m < count; m++)
                {
                    EventMgr.Instance.EventTrigger(g_emEvent.FristMeet, this.npcs[k], new object[] { this.npcs[m] });
                }
            }
            // Passes the flag to the window first, then gives the window this machine so it can
            // call the slot methods.
            Wnd_NpcGentrate.Instance.ShowOrUpdate(new object[] { frist });
            Wnd_NpcGentrate.Instance.InitData(this);
        }

        /// <summary>
        /// Grows the array by one, copying the existing NPCs, then generates the new last slot with
        /// makerelation on. The newcomer gets beginning favour and random relations with everyone,
        /// plus first-meet events.
        /// </summary>
        public void AddNpcSlot()
        {
            Npc[] originnpc = new Npc[this.npcs.Length + 1];
            for (int i = 0; i < this.npcs.Length; i++)
            {
                originnpc[i] = this.npcs[i];
            }
            this.npcs = originnpc;
            Npc npc = this.RandomNpc(originnpc.Length - 1, true, g_emNpcSex.None, 0, false, null, null, false);
        }

        /// <summary>
        /// Shrinks the array by one and discards the last NPC. The copy stops one short, so only
        /// the last slot is lost.
        /// </summary>
        public void RemoveNpcSlot()
        {
            Npc[] originnpc = new Npc[this.npcs.Length - 1];
            for (int i = 0; i < originnpc.Length; i++)
            {
                originnpc[i] = this.npcs[i];
            }
            int index = this.npcs.Length - 1;
            // A null last slot is dropped without touching relations. Otherwise every NPC, the
            // removed one included, forgets its relationship and favour toward it before the thing
            // is removed.
            if(this.npcs[index] != null)
            {

                for (int i = 0; i < this.npcs.Length; i++)
                {
                    Npc npc = this.npcs[i];
                    npc.PropertyMgr.RelationData.RemoveNpcRelationShip(this.npcs[index]);
                    npc.PropertyMgr.RelationData.RemoveNpcFavour(this.npcs[index]);
                }
                ThingMgr.Instance.RemoveThing(this.npcs[index], true);
            }
            
            this.npcs = originnpc;
        }

        /// <summary>
        /// Places each NPC on a random birth grid of the current world map, in the player camp.
        /// Every slot must already hold an NPC.
        /// </summary>
        public void PutDownAllNpc()
        {
            for (int i = 0; i < this.npcs.Length; i++)
            {
                NpcMgr.Instance.AddNpc(this.npcs[i], WorldMgr.Instance.curWorld.map.RandomBronGrid(), WorldMgr.Instance.curWorld.map, g_emFightCamp.Player);
            }
        }

        /// <summary>
        /// Gives list[index] random relationships toward every other valid NPC in the list. It then
        /// recomputes RivalInlove across the whole list, because a new Fancy, Lover or Spouse can
        /// create or end rivalries between any pair.
        /// </summary>
        public static void MakeRelation(int index, Npc[] list = null, bool begin = false)
        {
            Npc self = list[index];
            for (int i = 0; i < list.Length; i++)
            {
                Npc npc = list[i];
                if (self == npc)
                {
                    continue;
                }
                if (!npc.IsValid)
                {
                    continue;
                }
                // begin adds "BeginTogether" favour in both directions. The relationships below
                // are only added from self toward npc.
                if (begin)
                {
                    self.PropertyMgr.RelationData.AddFavour(npc, "BeginTogether");
                    npc.PropertyMgr.RelationData.AddFavour(self, "BeginTogether");
                }
                // When both NPCs are reincarnates, a relation listed for the other's ID in self's
                // data is used as is, and the random relation roll is skipped.
                if (self.Reaincarnate > 0 && npc.Reaincarnate > 0)
                {
                    ReincarnateData data = NpcMgr.Instance.GetReincarnateDataByID(self.Reaincarnate);
                    string name = null;
                    if (data.Relations.TryGetValue(npc.Reaincarnate, out name))
                    {
                        self.PropertyMgr.RelationData.AddRelationShip(npc, name);
                        continue;
                    }
                }
                // A rolled relation is kept only if no feature of self bans its name and no
                // feature of npc bans its opposite.
                NpcRelationDef def = NpcMgr.Instance.RandomRelation(self, npc, 0.02f);
                if (def != null && (CheckFeatureRelation(self, def.Name) == false && CheckFeatureRelation(npc, def.Opposite) == false))
                {
                    bool isNext = true;
                    // A rolled Spouse is rejected when either NPC's reincarnate data already names
                    // a Spouse with a different reincarnate ID. This keeps scripted marriages from
                    // being overridden by a random one.
                    if (def.Name == "Spouse")
                    {
                        if (self.Reaincarnate > 0)
                        {
                            ReincarnateData data = NpcMgr.Instance.GetReincarnateDataByID(self.Reaincarnate);
                            if (data.Relations != null)
                                foreach (var item in data.Relations)
                                {
                                    if (item.Value == def.Name && item.Key != npc.Reaincarnate)
                                    {
                                        isNext = false;
                                        break;
                                    }
                                }


                        }
                        if (isNext && npc.Reaincarnate > 0)
                        {
                            ReincarnateData data = NpcMgr.Instance.GetReincarnateDataByID(npc.Reaincarnate);
                            if (data.Relations != null)
                                foreach (var item in data.Relations)
                                {
                                    if (item.Value == def.Name && item.Key != self.Reaincarnate)
                                    {
                                        isNext = false;
                                        break;
                                    }
                                }
                        }
                    }
                    if (isNext)
                        self.PropertyMgr.RelationData.AddRelationShip(npc, def.Name);
                }
            }

            // Second pass over every ordered pair of valid NPCs, including each NPC paired with
            // itself.
            for (int i = 0; i < list.Length; i++)
            {
                for (int j = 0; j < list.Length; j++)
                {

                    Npc n1 = list[i];
                    if (!n1.IsValid)
                    {
                        continue;
                    }
                    Npc n2 = list[j];
                    if (!n2.IsValid)
                    {
                        continue;
                    }
                    // RivalInlove is cleared first, so a pair whose shared interest has
                    // disappeared loses the rivalry.
                    n1.PropertyMgr.RelationData.RemoveRelationShip(n2, "RivalInlove");
                    // n1 becomes n2's rival when any NPC that n1 fancies is also fancied by, the
                    // lover of, or the spouse of n2. For example, if A fancies C and B is married
                    // to C, then A gets RivalInlove toward B.
                    List<Npc> list1 = n1.PropertyMgr.RelationData.GetRelationShipNpcs("Fancy");
                    if (list1 != null && list1.Count > 0)
                    {
                        List<Npc> list2 = new List<Npc>();
                        List<Npc> templist = n2.PropertyMgr.RelationData.GetRelationShipNpcs("Fancy");
                        if (templist != null)
                            list2.AddRange(templist);
                        templist = n2.PropertyMgr.RelationData.GetRelationShipNpcs("Lover");
                        if (templist != null)
                            list2.AddRange(templist);
                        templist = n2.PropertyMgr.RelationData.GetRelationShipNpcs("Spouse");
                        if (templist != null)
                            list2.AddRange(templist);
                        foreach (Npc inlove in list1)
                        {
                            if (list2.Contains(inlove))
                            {
                                n1.PropertyMgr.RelationData.AddRelationShip(n2, "RivalInlove");
                                break;
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Regenerates the NPC in one slot. A nonzero seed (with names and comenpc) reproduces a
        /// specific NPC; zero draws a fresh seed. With experience set, it also assigns life
        /// experiences from a point budget.
        /// </summary>
        public Npc RandomNpc(int index, bool makerelation = false, g_emNpcSex sex = g_emNpcSex.None, int seed = 0, bool experience = false, string pname = null, string sname = null, bool comenpc = false)
        {
            KLog.Dbg("{0}{1}:{2}", pname, sname, seed);
            // recordSeed is drawn before the global seed is changed. The end of the method reseeds
            // with it, so later random draws do not keep following this NPC's seed.
            int recordSeed = UnityEngine.Random.Range(-10000000, 10000000);
            if (seed != 0)
            {
                World.SetRandomSeed(seed);
            }
            else
            {
                seed = UnityEngine.Random.Range(-999999999, 999999999);
                World.SetRandomSeed(seed);
            }
            Npc npc;
            
            // The NPC already in the slot is detached from everyone's relation and favour data and
            // removed before its replacement is made.
            if (this.npcs[index] != null)
            {
                for (int i = 0; i < this.npcs.Length; i++)
                {
                    Npc item = this.npcs[i];
                    item.PropertyMgr.RelationData.RemoveNpcRelationShip(this.npcs[index]);
                    item.PropertyMgr.RelationData.RemoveNpcFavour(this.npcs[index]);
                }
                ThingMgr.Instance.RemoveThing(this.npcs[index], true);
            }
            
            // The static generator reseeds from seed itself and resolves the reincarnate data
            // again. The lookup on the next lines is only used for clothing material and
            // experiences.
            npc = RandomNpc("Human", sex, seed, null, pname, sname, comenpc);
            ReincarnateData reincarnate = null;
            if (comenpc)
            {
                reincarnate = NpcMgr.Instance.GetReincarnateDataByName(pname + sname, sex);
            }

            // Reseeds with the same seed before dressing, so the clothing rolls come out the same
            // for a given seed.
            World.SetRandomSeed(seed);
            // Female NPCs, or any NPC when the base temperature is 25 or below, always get a top.
            // Others get one at the 0.8 rate. Trousers are always equipped.
            if (npc.Sex == g_emNpcSex.Female || npc.world.Weather.GetBaseTemperature() <= 25f || World.RandomRate(0.8f))
            {
               npc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.Clothes, 0, 12, 0f, npc.world.Weather.GetSeason(), reincarnate == null ? null : reincarnate.ClothesStuff), g_emEquipType.None);
            }

            npc.EquipItem(ItemRandomMachine.RandomItem(g_emItemLable.Trousers, 0, 12, 0f, npc.world.Weather.GetSeason(), reincarnate == null ? null : reincarnate.ClothesStuff), g_emEquipType.None);
            npc.SetCamp(g_emFightCamp.Player);
            this.npcs[index] = npc;
            // The experience budget is 5 plus the NPC's LeadExperienceAddtion. Each scripted
            // reincarnate experience with a known def subtracts its Point cost. Whatever stays
            // positive is spent on random experiences; for example, a budget of 5 minus costs of 2
            // and 2 leaves 1.
            if (experience)
            {
                int npcPoint = 5 + (int)npc.GetProperty("LeadExperienceAddtion");
                if (reincarnate != null && reincarnate.Experiences.Count > 0)
                {
                    foreach (var item in reincarnate.Experiences)
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            continue;
                        }
                        NpcExperienceDef emNpcExperienceType = NpcMgr.Instance.ExperienceMgr.GetDef(item);
                        if (emNpcExperienceType != null)
                        {
                            npc.PropertyMgr.AddExperience(item);
                            npcPoint -= emNpcExperienceType.Point;
                        }
                    }
                }

                if (npcPoint > 0)
                {
                    NpcMgr.Instance.ExperienceMgr.RandomNpcExperiences(npc, npcPoint, reincarnate != null);
                }
            }
           
            // Links the new NPC into the existing set with beginning favour, then fires FristMeet
            // in both directions with every slot, itself included.
            if (makerelation)
            {
                MakeRelation(index, this.npcs, true);
                for (int j = 0; j < this.npcs.Length; j++)
                {
                    EventMgr.Instance.EventTrigger(g_emEvent.FristMeet, npc, new object[] { this.npcs[j] });
                    EventMgr.Instance.EventTrigger(g_emEvent.FristMeet, this.npcs[j], new object[] { npc });
                }
            }
            if (seed != 0)
                World.SetRandomSeed(recordSeed);
            return npc;
        }

        /// <summary>
        /// True when any of the NPC's features lists name in BanRelations. MakeRelation uses it to
        /// veto rolled relations.
        /// </summary>
        public static bool CheckFeatureRelation(Npc npc, string name)
        {
            for (int i = 0; i < npc.PropertyMgr.FeatureList.Count; i++)
            {
                NpcFeatureDef feature = npc.PropertyMgr.FeatureList[i];
                if (feature.BanRelations != null)
                {
                    if (feature.BanRelations.Contains(name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Generates a male and a female of the NPC's race with ages fit for a Parent relation. In
        /// the shown code they are only logged, and either may be null when no age match is found.
        /// </summary>
        public static void RandomParent(Npc npc)
        {
            NpcRelationDef relationDef = NpcMgr.Instance.GetRelationDef("Parent");
            // The age window is bounded below by the relation's AgeMin and npc.Age + AgeOffsetMin,
            // and above by 100 and npc.Age + AgeOffsetMax. For example, AgeMin 16, Age 20 and
            // offsets 18 to 40 give 38 to 60.
            Vector2 age = new Vector2(relationDef.AgeMin, 100);
            age.x = Mathf.Max(age.x, npc.Age + relationDef.AgeOffsetMin);
            age.y = Mathf.Min(age.y, npc.Age + relationDef.AgeOffsetMax);
            Npc face = NpcRandomMechine.RandomNpc(npc.RaceDefName, g_emNpcSex.Male, 0, age);
            Npc female = NpcRandomMechine.RandomNpc(npc.RaceDefName, g_emNpcSex.Female, 0, age);
            KLog.Dbg("F:" + (face == null ? "null" : face.GetName()));
            KLog.Dbg("M:" + (female == null ? "null" : female.GetName()));
        }


        /// <summary>
        /// Builds one NPC and rerolls it until its age is below its MaxAge and, if given, inside
        /// the age window. NPCs with reincarnate data are accepted as built.
        /// </summary>
        public static Npc RandomNpc(string race, g_emNpcSex sex = g_emNpcSex.None, int seed = 0, Vector2? age = null, string pname = null, string sname = null, bool comenpc = false)
        {

            ReincarnateData reincarnateData = null;
            if (comenpc)
            {
                reincarnateData = NpcMgr.Instance.GetReincarnateDataByName(pname + sname, sex);
            }
            Npc npc = _RandomNpc(race, sex, seed, pname, sname, comenpc, reincarnateData);
            int count = 0;
            // Each reroll removes the rejected NPC and takes its new seed from the World random
            // stream, which the rejected NPC's seed has just set. A given starting seed therefore
            // leads to the same sequence of retries.
            while (reincarnateData == null && (npc.PropertyMgr.Age >= npc.PropertyMgr.GetProperty("MaxAge") ||
                 (age != null && (npc.PropertyMgr.Age < age.Value.x || npc.PropertyMgr.Age > age.Value.y))))
            {
                Debug.LogError("Random More");
                seed = World.RandomRange(-999999999, 999999999);
                ThingMgr.Instance.RemoveThing(npc);
                npc = null;
                count++;
                // Only a call with an age window gives up, returning null after more than 20
                // rerolls. Without a window it keeps trying until an NPC fits.
                if (age != null && count > 20)
                {
                    return null;
                }
                npc = _RandomNpc(race, sex, seed, pname, sname, comenpc);
            }
            return npc;
        }

        /// <summary>
        /// Returns count NPCs chosen from at least 10 ranked candidates. Some picks may be swapped
        /// for reincarnates. Unchosen candidates are removed from ThingMgr.
        /// </summary>
        public static List<Npc> RandomBestNpcs(string race, int count, int level = 0, float reincarnate = 0)
        {
            List<Npc> npcs = new List<Npc>();
            for (int i = 0; i < Mathf.Max(count, 10); i++)
            {
                npcs.Add(NpcRandomMechine.RandomNpc(race, g_emNpcSex.None));
            }
            try
            {

                // Sorts ascending by the sum of Perception, Physique, Charisma, Intelligence and
                // Luck plus (50 - Age) / 2, so higher scores move toward the end of the list.
                npcs.Sort((n1, n2) => { return ((n1.PropertyMgr.Perception + n1.PropertyMgr.Physique + n1.PropertyMgr.Charisma + n1.PropertyMgr.Intelligence + n1.PropertyMgr.Luck + (50 - n1.Age) / 2)
                        .CompareTo(n2.PropertyMgr.Perception + n2.PropertyMgr.Physique + n2.PropertyMgr.Charisma + n2.PropertyMgr.Intelligence + n2.PropertyMgr.Luck + (50 - n2.Age) / 2)); });
                level = Mathf.Clamp(level, 0, 10);
                // level, clamped to 0 to 10, moves the start of the picked window toward higher
                // scores. The window stays inside the list: with 10 candidates and count 3, level
                // 10 gives index 6, and positions 6 to 8 are taken.
                int index = Mathf.Max(0, Mathf.Clamp(level, 0, npcs.Count - 1 - count));
                List<Npc> npcs1 = new List<Npc>();
                for (int i = index; i < index + count; i++)
                {
                    // When the school master matches a fixed name and that reincarnate ID has not
                    // yet been marked as seen, the pick is replaced by that reincarnate NPC. The
                    // ID is marked as seen first, so this happens only once.
                    if (SchoolMgr.Instance.Created && SchoolMgr.Instance.MasterID > 0)
                    {
                        Thing thing = ThingMgr.Instance.FindThingByID(SchoolMgr.Instance.MasterID);
                        if (thing != null && thing.GetName() == "寅九妹" && !World.Instance.CheckReincarnateSee(1056))
                        {
                            World.Instance.AddReincarnateSee(1056);
                            ReincarnateData data = NpcMgr.Instance.GetReincarnateDataByID(1056);
                            npcs1.Add(NpcRandomMechine.RandomNpc(race, data.Sex, 0, null, data.LastName, data.FristName, true));
                            continue;
                        }
                    }

                    // Otherwise each pick may become a random reincarnate at the reincarnate rate.
                    // Its ID is recorded as seen before the NPC is built.
                    if (World.RandomRate(reincarnate))
                    {
                        ReincarnateData data = NpcMgr.Instance.RandomReincarnateData(true);
                        if (data != null)
                        {
                            World.Instance.AddReincarnateSee(data.ID);
                            npcs1.Add(NpcRandomMechine.RandomNpc(race, data.Sex, 0, null, data.LastName, data.FristName, true));
                            continue;
                        }
                    }
                    npcs1.Add(npcs[i]);
                }
                // Replaced candidates are not in npcs1, so they are removed along with the
                // unpicked ones.
                for (int i = 0; i < npcs.Count; i++)
                {
                    if (!npcs1.Contains(npcs[i]))
                    {
                        ThingMgr.Instance.RemoveThing(npcs[i]);
                    }
                }
                return npcs1;
            }
            catch (Exception ex)
            {
                // Any failure while ranking or picking removes every candidate and returns null.
                KLog.Err(ex.ToString());
                for (int i = 0; i < npcs.Count; i++)
                {
                    ThingMgr.Instance.RemoveThing(npcs[i]);
                }
            }
            return null;
        }


       

        /// <summary>
        /// Builds a human straight from the reincarnate data for id, with a fresh random seed and
        /// no age reroll. It returns null when the ID is unknown.
        /// </summary>
        public static Npc MakeReincarnateNpc(int id)
        {
            ReincarnateData data = NpcMgr.Instance.GetReincarnateDataByID(id);
            if (data == null)
                return null;
            return _RandomNpc("Human", data.Sex, 0, data.LastName, data.FristName, true, data);

        }


        /// <summary>
        /// Does the actual generation. A seed of zero is replaced by a fresh one. The global seed
        /// is set once here, so every later draw in this method follows from npc.Seed.
        /// </summary>
        private static Npc _RandomNpc(string race, g_emNpcSex sex = g_emNpcSex.None, int seed = 0, string pname = null, string sname = null, bool comenpc = false, ReincarnateData Reincarnate = null)
        {
            Npc npc;
            if (seed == 0)
            {
                seed = UnityEngine.Random.Range(-999999999, 999999999);
            }

            World.SetRandomSeed(seed);
            RaceDef def = NpcMgr.Instance.GetRaceDef(race);
            npc = ThingMgr.Instance.AddEmptyNpcThing(def.Template); 
            npc.Seed = seed;
            npc.InitNpc(def, true, false, true, sex);
            npc.ComeNpc = comenpc;
            npc.PropertyMgr.ChangeName(pname, sname);
            // Reincarnate values override the rolled ones only where set. Age, Hair and Beard
            // apply when positive, and a Beard of -1 clears the beard to 0.
            if (Reincarnate != null)
            {
                npc.Reaincarnate = Reincarnate.ID;
                if (Reincarnate.Age > 0)
                {
                    npc.PropertyMgr.Age = Reincarnate.Age;
                }
                if (Reincarnate.Hair > 0)
                {
                    npc.HairID = Reincarnate.Hair;
                }
                if (Reincarnate.Beard > 0)
                {
                    npc.HuziID = Reincarnate.Beard;
                }
                if (Reincarnate.Beard == -1)
                {
                    npc.HuziID = 0;
                }

            }

            if (def.RaceType == g_emNpcRaceType.Wisdom)
            {


                // A childhood backstory applies once the age reaches ChildhoodAge, and an adult
                // one from AdultAge. A scripted story is used when its ID is set and found;
                // otherwise a random one of the matching grade, sex and race is used.
                if (npc.PropertyMgr.Age >= def.ChildhoodAge)
                {
                    NpcBackstoryData story = null;
                    if(Reincarnate != null && Reincarnate.BackStory1 > 0)
                        story = NpcMgr.Instance.GetStory(Reincarnate.BackStory1);
                    if (story == null)
                        story = NpcMgr.Instance.GetRandomStory(g_emBackstoryGrades.Childhood, npc.PropertyMgr.Sex, npc.PropertyMgr.Race);
                    npc.PropertyMgr.EffectStory(story);
                }
                if (npc.PropertyMgr.Age >= def.AdultAge)
                {
                    NpcBackstoryData story = null;
                    if (Reincarnate != null && Reincarnate.BackStory2 > 0)
                        story = NpcMgr.Instance.GetStory(Reincarnate.BackStory2);
                    if (story == null)
                        story = NpcMgr.Instance.GetRandomStory(g_emBackstoryGrades.Adult, npc.PropertyMgr.Sex, npc.PropertyMgr.Race);
                    npc.PropertyMgr.EffectStory(story);
                }

                // The third backstory comes only from reincarnate data, whatever the age.
                if (Reincarnate != null && Reincarnate.BackStory3 > 0)
                {
                    NpcBackstoryData story = NpcMgr.Instance.GetStory(Reincarnate.BackStory3);
                    if (story != null)
                    {
                        npc.PropertyMgr.EffectStory(story);
                    }
                }


                // Features are filled toward 3. The ones gained from backstories and any non-empty
                // reincarnate features reduce the count, which can go to zero or below.
                int count = 3 - npc.PropertyMgr.FeatureList.Count;
                if (Reincarnate != null && Reincarnate.Features.Count > 0)
                {
                    foreach (var item in Reincarnate.Features)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            npc.PropertyMgr.AddFeature(item);
                            count--;
                        }
                    }
                }

                if (count > 0)
                {
                    // Each remaining feature slot i is rolled at 0.15 * i, so the first pass uses
                    // a rate of zero. With 3 slots left the rates are 0, 0.15 and 0.30.
                    for (int i = 0; i < count; i++)
                    {
                        if (World.RandomRate(0.15f * (float)i))
                        {
                            npc.PropertyMgr.AddFeature(NpcMgr.Instance.FeatureMgr.GetRandomFeature());
                        }
                    }
                }


                NpcSkillData skill = npc.PropertyMgr.SkillData;
                // Banned Sew, Smithing and Handwork jobs with a positive value are counted instead
                // of banning their linked skill. Every other entry bans its linked skill when a
                // link exists. Three such manual bans ban the Manual skill.
                Dictionary<g_emBehaviourWorkKind, int> banList = npc.PropertyMgr.BanJobMap;
                int manualCount = 0;
                foreach (var item in banList)
                {

                    if (item.Value > 0)
                    {
                        if (item.Key == g_emBehaviourWorkKind.Sew || item.Key == g_emBehaviourWorkKind.Smithing || item.Key == g_emBehaviourWorkKind.Handwork)
                        {
                            manualCount++;
                            continue;
                        }

                    }
                    if (GameDefine.BehaviourLinkSkill.ContainsKey(item.Key))
                    {
                        skill.BanSkill(GameDefine.BehaviourLinkSkill[item.Key]);
                    }
                }

                if (manualCount >= 3)
                {
                    skill.BanSkill(g_emNpcSkillType.Manual);
                }

                skill.FixSkillData();

                // Collects the skills from Fight to DanQi that exist and are not banned. Love,
                // skill points and experience below are spread only over this list.
                List<g_emNpcSkillType> skillType = new List<g_emNpcSkillType>();
                for (int i = (int)g_emNpcSkillType.Fight; i <= (int)g_emNpcSkillType.DanQi; i++)
                {
                    NpcSkillData.NpcSkillUnit temp = skill.GetSkill((g_emNpcSkillType)i);
                    if (temp == null || temp.Ban)
                    {
                        continue;
                    }
                    skillType.Add(temp.Type);
                }

                if (skillType.Count > 0)
                {
                    // Marks a random number of these skills with love level 1, then another random
                    // number with love level 2. The same skill can be drawn more than once.
                    int goodCount = World.RandomRange(1, 3), badCount = World.RandomRange(0, 3);
                    for (int i = 0; i < goodCount; i++)
                    {

                        g_emNpcSkillType type = skillType[World.RandomRange(0, skillType.Count)];
                        if (skill.GetSkill(type).Ban)
                        {
                            i--;
                            continue;
                        }
                        skill.AddSkillLove(type, 1);
                    }
                    for (int i = 0; i < badCount; i++)
                    {

                        g_emNpcSkillType type = skillType[World.RandomRange(0, skillType.Count)];
                        if (skill.GetSkill(type).Ban)
                        {
                            i--;
                            continue;
                        }
                        skill.AddSkillLove(type, 2);
                    }
                }

                // Each skill from Fabao to Barrier has a 0.3 chance of love. Of those, 0.35 get
                // level 2, so overall 10.5 percent get level 2 and 19.5 percent get level 1.
                for (g_emNpcSkillType i = g_emNpcSkillType.Fabao; i <= g_emNpcSkillType.Barrier; i++)
                {
                    if (World.RandomRate(0.3f))
                    {
                        if (World.RandomRate(0.35f))
                        {
                            skill.AddSkillLove(i, 2);
                        }
                        else
                        {
                            skill.AddSkillLove(i, 1);
                        }
                    }
                }

                // Adds a random number of single points to random base properties. A property that
                // is already at 10 or more is skipped.
                int propertyCount = World.RandomRange(0, 6);
                for (int i = 0; i < propertyCount; i++)
                {
                    g_emNpcBasePropertyType type = (g_emNpcBasePropertyType)World.RandomRange(0, 5);
                    if (npc.PropertyMgr.BaseData.GetValue(type) < 10)
                        npc.PropertyMgr.BaseData.AddAddion(type, 1, 0);
                }




                // The skill point pool is (30 + YearSkillPoint * min(Age, 40)) *
                // IntelligenceSkillEXPConstant, rounded down. For example, 1 point per year at age
                // 25 with a constant of 1 gives 55.
                int skillPoint = Mathf.FloorToInt((30 + def.YearSkillPoint * Mathf.Min(npc.PropertyMgr.Age, 40)) * npc.GetProperty("IntelligenceSkillEXPConstant"));
                Dictionary<g_emNpcSkillType, int> skillCountMap = new Dictionary<g_emNpcSkillType, int>();
                // Every loved skill first gets one point from the pool. The rest go one at a time
                // to randomly drawn skills from the list.
                for (int i = 0; i < skillType.Count; i++)
                {
                    int love = skill.GetSkillLove(skillType[i]);
                    if (love > 0)
                    {
                        skillCountMap[skillType[i]] = 1;
                        skillPoint -= 1;
                    }
                }
                for (; skillPoint > 0; skillPoint--)
                {
                    g_emNpcSkillType type = skillType[World.RandomRange(0, skillType.Count)];
                    if (skillCountMap.ContainsKey(type))
                    {
                        skillCountMap[type] += 1;
                    }
                    else
                    {
                        skillCountMap[type] = 1;
                    }
                }

                // Points become base levels according to love. With 4 points, love 0 gives 4, love
                // 1 gives floor(5.6) = 5 and love 2 gives 12, capped at 10.
                foreach (KeyValuePair<g_emNpcSkillType, int> pair in skillCountMap)
                {
                    int love = skill.GetSkillLove(pair.Key);

                    if (love == 0)
                    {
                        skill.AddSkillBaseLevel(pair.Key, Mathf.Min(pair.Value, 10));
                    }
                    else if (love == 1)
                    {
                        skill.AddSkillBaseLevel(pair.Key, Mathf.Min(Mathf.FloorToInt((float)pair.Value * 1.4f), 10));
                    }
                    else if (love == 2)
                    {
                        skill.AddSkillBaseLevel(pair.Key, Mathf.Min(Mathf.FloorToInt((float)pair.Value * 3f), 10));
                    }
                }

                // Each listed skill starts with random experience between 0 and 80 percent of its
                // MaxExp.
                for (int i = 0; i < skillType.Count; i++)
                {
                    NpcSkillData.NpcSkillUnit skillUnit = skill.GetSkill(skillType[i]);
                    skillUnit.Exp = World.RandomRange(0, skillUnit.MaxExp * 0.8f);
                }
                // Each skill from Fabao up to NUM receives a zero base-level addition.
                for (g_emNpcSkillType i = g_emNpcSkillType.Fabao; i < g_emNpcSkillType.NUM; i++)
                {
                    skill.AddSkillBaseLevel(i, 0);
                }
            }
            // The body rolls run in order and later ones overwrite earlier ones. A Big roll (0.1)
            // replaces Strong, and the last color roll that succeeds wins. Reincarnate body
            // settings are applied last, over all of them.
            npc.BodyType = g_emNpcBodyType.Normal;
            if (npc.PropertyMgr.Physique >= 5 && World.RandomRate(0.6f))
            {
                npc.BodyType = g_emNpcBodyType.Strong;
            }
            if (npc.PropertyMgr.Physique >= 5 && World.RandomRate(0.5f))
            {
                npc.BodyColor = 2;
            }
            if (World.RandomRate(0.1f))
            {
                npc.BodyType = g_emNpcBodyType.Big;
            }
            if (npc.Sex == g_emNpcSex.Female && World.RandomRate(0.5f))
            {
                npc.BodyColor = 1;
            }
            if (npc.Sex == g_emNpcSex.Male && World.RandomRate(0.2f))
            {
                npc.BodyColor = 1;
            }
            if (npc.Sex == g_emNpcSex.Male && npc.PropertyMgr.Physique <= 2 && World.RandomRate(0.3f))
            {
                npc.BodyColor = 3;
            }
            if(Reincarnate != null)
            {
                if (Reincarnate.BodyType != g_emNpcBodyType.None)
                    npc.BodyType = Reincarnate.BodyType;
                if (Reincarnate.BodyColor > 0)
                    npc.BodyColor = Reincarnate.BodyColor;
            }
            npc.PropertyMgr.RelationData.InitCache();
            // An NPC with comenpc set whose third backstory slot is still empty gets a story drawn
            // from a fixed ID range, applied with the second argument false.
            if (comenpc)
            {
                if (npc.PropertyMgr.BackStory[2] == null)
                {
                    npc.PropertyMgr.EffectStory(NpcMgr.Instance.GetStory(World.RandomRange(100002, 100007)), false);
                }
            }
            return npc;
        }
    }
}
#endregion
