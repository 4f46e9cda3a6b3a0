/*
 * Declares the shapes of saved game data. SL_GAME is the root that bundles per-system blocks such
 * as SL_World, SL_JOBS and SL_EVENTDRIVER, which nest further down to per-thing records like
 * SL_Npc and SL_Building. SLClassDataAddion<T> is the contract for objects that produce one of
 * these blocks with GetSaveData and take it back with LoadSaveData; ClassHelperConverter calls
 * both by reflection. SL_CommomData adds a positional store in which values are appended on save
 * and consumed in the same order on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObnoVo.JsonConver;
using ObnoVo.Fight;

namespace ObnoVo.SaveLoad
{
    /// <summary>
    /// Values go into three typed lists in call order; each Set returns the new index, and the Get
    /// methods read back through private cursors. For example, SetInt(5) then SetInt(7) return 0
    /// and 1; on load GetInt() gives 5 and then 7, and a third GetInt() throws
    /// ArgumentOutOfRangeException. Reads must follow the same order and types as the writes.
    /// </summary>
    public class SL_CommomData
    {
        /// <summary>
        /// The lists stay null until the first Set of that type, so a Get on a type that was never
        /// set throws NullReferenceException.
        /// </summary>
        public List<int> Ns;
        public List<float> Fs;
        public List<string> Ss;
        /// <summary>
        /// One read cursor per list, starting at 0; being private they are not written by Json.NET
        /// under default settings, so a freshly loaded object reads from the start.
        /// </summary>
        int Ip;
        int Fp;
        int Sp;

        public int SetInt(int n)
        {
            if (Ns == null)
            {
                Ns = new List<int>();
            }

            Ns.Add(n);
            return Ns.Count - 1;
        }

        public int SetFloat(float n)
        {
            if (Fs == null)
            {
                Fs = new List<float>();
            }

            Fs.Add(n);
            return Fs.Count - 1;
        }

        public int SetString(string n)
        {
            if (Ss == null)
            {
                Ss = new List<string>();
            }

            Ss.Add(n);
            return Ss.Count - 1;
        }

        public int GetInt()
        {
            return Ns[Ip++];
        }

        public float GetFloat()
        {
            return Fs[Fp++];
        }

        public string GetString()
        {
            return Ss[Sp++];
        }
    }

    //抽象数据确认与原对象没有依赖关系
    //接口中的数据类型只接收float游戏里所有能关联的数值必须以float为单位，提供关联序列化时转ID
    //保证数据结构不受Json的影响
    //每次调用Getsavedata后data将会重置，调用后修改需要保存的数据，需要调用对象的Dirty标签
    public abstract class SLClassDataAddion<T>
    {
        /// <summary>
        /// Called by ClassHelperConverter.WriteJson, which throws on a null return.
        /// </summary>
        abstract public T GetSaveData();
        /// <summary>
        /// Called by ClassHelperConverter.ReadJson after the object's tagged fields and properties
        /// are set; data may be null when the "_hd" key was absent.
        /// </summary>
        abstract public void LoadSaveData(T data);
    }

    public class SL_LingData
    {
        public int Size;
        //dic 无法序列化
        public List<int> Source = new List<int>();
        public List<int[]> Value = new List<int[]>();

    }

    public class SL_FightBody{
    }

    public class SL_Plant
    {
        //阶段序列与最后产出序列
        public float[] P;
    }

    public class SL_BuildingProduce
    {
        public int ProduceMID;
        public float Free;
        public List<BuildingProduce.BuildingProduceData> Produce = new List<BuildingProduce.BuildingProduceData>();
    }

    public class SL_Building
    {
        public int nP1;
        public int nP2;
        public float fP1;
        public List<int> Owners;
        public SL_BuildingProduce Produce;
    }

    public class SL_Npc{
        public float Ang;
        //拥有物品：左右手
        public int ItemInHand;
        public int NpcInHand;
        public int Bed;
        public int Practice;
        public int InBuilding;
        //装备
        public SL_NpcEquip Equip;
        public Dictionary<g_emNeedType,float> Needs = new Dictionary<g_emNeedType, float>();
        public Dictionary<string,float> Funs = new Dictionary<string, float>();


    }

    public class SL_NpcEquip{
        public int Normal;
        public Dictionary<int,int> Equips = new Dictionary<int, int>();
    }

    public class SL_NpcBodyData{
        //降低器官上限
        public float HealthValue;
        public bool Dying;
        public bool Dead;
        //悬浮性别与选项不同
        public int DID;

        //全身运行数据 大组为器官
        public Dictionary<string,NpcBodyData.PartGroupData> Groups = new Dictionary<string, NpcBodyData.PartGroupData>();
        //已伤害的永久标签 dic<defname,x,x.health,x> = removepart
        public List<string> RemoveParts = new List<string>();
        public List<NpcBodyData.NpcDamage> Damages = new List<NpcBodyData.NpcDamage>();
        public Dictionary<string,NpcBodyData.ElixirTreatTreatData> Elixirs = new Dictionary<string,NpcBodyData.ElixirTreatTreatData>();
    }

    public class SL_NpcMoodData{
        public int MID;
        public float RValue;
        public float CValue;
        public List<NpcMoodMgr.NpcMood> Moods =new List<NpcMoodMgr.NpcMood>();
        //bool无效不记录
        //记录情绪标签的固有值每次增减心情时如果存在设置对应心情值
        public Dictionary<string,float> MoodValueTol = new Dictionary<string, float>();
    }
    //数据部分
    public class SL_NpcPropertyMgr{
        public SL_NpcBodyData BodyData;
        public SL_NpcMoodData MoodData;
        public SL_NpcRelatiomData RelationData;
        //经历
        public List<int> BackStory = new List<int>();
        //特点
        public List<string> Feature = new List<string>();
        //特长
        public List<string> Experience = new List<string>();

        //保存派生类型ID 动态加载
        public List<int> Modifier = new List<int>();
    }

    /// <summary>
    /// Inherits the positional lists of SL_CommomData next to its own fields; Plant, Building and
    /// Npc hold the sub-blocks for those kinds of thing.
    /// </summary>
    public class SL_Thing:SL_CommomData
    {
        //0-1 1-2 2-物品 3-
        public int Rate;
        public int AtRoomID;
        public SL_Plant Plant;
        public SL_Building Building;
        public SL_Npc Npc;
    }

    public class SL_Areas{
        public int MID;//根据地图数据来划分的大区域
        public List<AreaBase> Areas = new List<AreaBase>(); //每块地的联机信息包含一个区域dic
        public Dictionary<int,List<int>> Wall = new Dictionary<int, List<int>>();//key == roomid
    }

    public class SL_AreaBase{
        public List<int> SpaceList = new List<int>();
    }

    public class SL_CMD
    {
        
    }

    public class SL_CMDs
    {
        public int id;
        public List<Command> CMDs = new List<Command>();
    }

    public class SL_Map
    {
        public SL_Spread Spread;
        //Dic<RoomID,float<0-1> 土壤肥力
        //每次重生产物种类多少受肥力影响，产出时参考肥力
        public Dictionary<int,float> Fertility = new Dictionary<int, float>();

        public class SL_Spread
        {
            public Dictionary<int,SpreadMapData.SpreadData> Datas = new Dictionary<int, SpreadMapData.SpreadData>();
        }

    }

    public class SL_Job
    {
        //for job restore
        public int CMD;
        public KStateQ State;
        public int nP1;
        public int nP2;
        public int nP3;
        //记录已完成的Toil 数据
        public List<ToilBase> Toils = new List<ToilBase>();
    }

    public class SL_Toil
    {
        public KStateQ State;
        public int nP1;
        public int nP2;
        public int nP3;
        public string sP1;
    }

    public class SL_Bag
    {
        public List<int> Items = new List<int>();
    }
    public class SL_Modifier
    {
        public int OwnerID;
        public string DefName;
        public string FromFeature;
        public string FromExperience;
    }

    /// <summary>
    /// Groups the map-side blocks: commands, areas, things, fog state, the World object itself and
    /// the snow values in Render.
    /// </summary>
    public class SL_World
    {
        public SL_CMDs cmds;
        public SL_Areas areas;//左右地区
        public SL_Things thing;//东西associate
        public FoW.SL_FogData fog;
        public World world;
        public SL_RENDER Render;
    }

    public class SL_JOBS
    {
        public int JobID;
        public List<JobBase> jobs = new List<JobBase>();
    }

    public class SL_MSGS
    {
        public List<MsgMgr.MsgData>data;
    }

    public class SL_MODIFIERS
    {
        public Dictionary<int,Modifier.ModifierBase>data;
        public int id;
    }
    public class SL_FIGHTMGR
    {
    }

    public class SL_RENDER
    {
        public float RoofSnow;
        public float BuildingSnow;
        public float PlantSnow;
        
    }
    public class SL_SKILL
    {
        //技能数据缓存
        public Dictionary<string, FightSkillDef> SkillDefs = new Dictionary<string, FightSkillDef>();
        public Dictionary<string,int> SkillDefIndex = new Dictionary<string, int>();
    }
    public class SL_MISSILE
    {
        //记录技能ID与唯一标识相关
        public int ID;
        public Dictionary<int, MissileBase> Missiles = new Dictionary<int, MissileBase>();
    }

    public class SL_FABAOS
    {
        public int MID;
        public List<SL_FABAO> Fabaos = new List<SL_FABAO>();
        public class SL_FABAO
        {
            public float[] Pos;
            public int ID;
            public int Owner;
            public int Item;
            public int Target;
            public float Cloud;
            public g_emFaBaoMode Mode;
            public g_emFaBaoState State;
        }
    }
    public class SL_EVENTDRIVER
    {
        public string Driver;
        public int LastDangerous;
        public int LastSerious;
        public int EventDataID;
        /// <summary>
        /// Starts at -2 on a new instance; a loaded save overwrites it with the stored value.
        /// </summary>
        public int LastTryDay = -2;
        //X ,Y,Event ,EXID
        public List<float[]> Events = new List<float[]>();
        //事件Data仅保持当前存在的事件 事件持续记录存储原数据方便UI操作
        //int 为 EID
        public Dictionary<int,GameEventMgr.EventSaveData> EventData = new Dictionary<int, GameEventMgr.EventSaveData>();

        //事件发起记录 防止重复触发
        public Dictionary<string,int> LastHappen = new Dictionary<string, int>();
        /// <summary>
        /// Returns 0 for a type never recorded, because TryGetValue sets the out value to default
        /// when the key is absent; GetLastHappen("x") gives 0 before SetLastHappen("x", 12) and 12
        /// afterwards.
        /// </summary>
        public int GetLastHappen(string type)
        {
            int day = 0;
            LastHappen.TryGetValue(type,out day);
            return day;
        }
        /// <summary>
        /// Indexer assignment adds the key or overwrites its day, so only the latest day per type
        /// is kept.
        /// </summary>
        public void SetLastHappen(string type ,int day)
        {
            LastHappen[type] = day;
        }

        //事件权重修饰符保存 防止SL时产生变化
        public List<GameEventMgr.WeightModifier> WeightModifiers = new List<GameEventMgr.WeightModifier>();
    }

    public class SL_PlACE
    {
        public Dictionary<string, PlacesMgr.PlaceData> Founded = new Dictionary<string, PlacesMgr.PlaceData>();
        public List<PlacesMgr.MapExploreData> MapExplors = new List<PlacesMgr.MapExploreData>();
    }

    public class SL_STORY
    {
        public List<SecretData> Secrets;
        public Dictionary<int,float> LastTrigger;
    }

    public class SL_TEACH
    {
        public List<int> Finished;
    }

    /// <summary>
    /// Root of a saved game; each field holds one system's block.
    /// </summary>
    public class SL_GAME
    {
        //地图尺寸
        public int MapSize;
        //创建游戏的版本 （用于修复兼容问题）
        public string Version;
        public SL_World World;
        public SL_JOBS Jobs;
        /// <summary>
        /// Unlike its neighbours, School holds a SchoolMgr instance directly instead of an SL_
        /// block.
        /// </summary>
        public SchoolMgr School;
        public SL_MSGS Msg;
        public SL_MODIFIERS Modifier;
        public SL_ESOTERICAL Esoterica;
        public SL_SKILL Skill;
        public SL_MISSILE Missile;
        public SL_FABAOS Fabao;
        public SL_EVENTDRIVER EventDriver;
        public SL_PlACE Place;
        public SL_STORY Story;
        public SL_TEACH Teach;

        public List<int[]> HotNpc;

        public string Seed;
    }
}

namespace ObnoVo
{
    /// <summary>
    /// Has no members; it serves only as a common base type.
    /// </summary>
    public abstract class ISaveable
    {
        

    }
    /// <summary>
    /// Carries no data and may be placed on any target, with subclasses inheriting it, so only its
    /// presence carries meaning.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class NeedSave:System.Attribute{}
}
