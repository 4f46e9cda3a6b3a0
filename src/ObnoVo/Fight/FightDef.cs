/*
 * Declares the XML-serialised data for combat: damage lists grouped by source and element, missile
 * parameters, and skill definitions gathered under a FightSkills root. Most numeric fields start
 * at int.MinValue or float.MinValue, so a value missing from the XML stays distinct from an
 * explicit zero. The static _Base instances hold a full set of default values for those fields.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;



namespace ObnoVo.Fight
{
    public class FightDef
    {
        public FightDamagesData FightDamages;
    }

    public class FightDamagesData
    {
        /// <summary>
        /// Each entry of these lists is read and written as an li element inside an element named
        /// after the field, e.g. &lt;Jin&gt;&lt;li&gt;…&lt;/li&gt;&lt;/Jin&gt;.
        /// </summary>
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> FaBao;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Skill;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Jin;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Mu;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Shui;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Huo;
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> Tu;
    }

    //这是弹道数据
    public class MissileData
    {
        public float p1;
        public float p2;
        public float p3;
        public float p4;
    }
    //这是弹道数据
    public class MissileDataBak
    {
        public g_emMissileShape StartShape;
        public g_emMissileShootMode ShootMode;
        /// <summary>
        /// These starting values mark a field as not given in the XML; KilledExplode uses
        /// int.MaxValue for this, where the other int fields use int.MinValue.
        /// </summary>
        public int Count = int.MinValue;
        public float Param1 = float.MinValue;
        public float Param2 = float.MinValue;
        public float Param3 = float.MinValue;
        public int StartCount = int.MinValue;
        public float StartInterval = float.MinValue;
        public int ShootCount = int.MinValue;
        public float ShootInterval = float.MinValue;
        public float Speed = float.MinValue;
        public float RotSpeed = float.MinValue;
        public int KilledExplode = int.MaxValue;
        public float ExplodeRadius = float.MinValue;
        public float ExplodeDelay = float.MinValue;

        public int HitCount = int.MinValue;

        /// <summary>
        /// Supplies a value for every sentinel-initialised field; StartShape and ShootMode keep
        /// their enum defaults.
        /// </summary>
        public static MissileDataBak _Base = new MissileDataBak
        {
            HitCount = 1,
            ExplodeDelay = 0,
            ExplodeRadius = 0,
            KilledExplode = 0,
            Param1 = 0,
            Param2 = 0,
            Param3 = 0,
            Speed = 10f,
            RotSpeed = 5f,
            ShootInterval = 0.1f,
            StartCount = 999999,
            StartInterval = 0,
            Count = 1,
            ShootCount = 99999,
        };
    }

    public class FightSkillEffects
    {
        [XmlArrayItem("li")]
        public List<NpcDamagePackUnit> AtkDamage;
        public string Modifier;
    }

    /// <summary>
    /// A skill read from XML: Parent and Name are attributes, the other public fields are child
    /// elements, and _Init is never serialised.
    /// </summary>
    public class FightSkillDef
    {
        //===是不是已初使化了====
        [XmlIgnore]
        public bool _Init;
        //父模板
        [XmlAttribute]
        public string Parent;
        /// <summary>
        /// 为定义内部的名称
        /// </summary>
        [XmlAttribute]
        public string Name;
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName;
        public g_emElementKind Element;
        /// <summary>
        /// 显示在技能栏中
        /// </summary>
        public int ShowInUI = int.MinValue;
        /// <summary>
        /// 这个技能能否中断
        /// </summary>
        public int CanInterrupt = int.MinValue;
        /// <summary>
        /// 消耗灵力
        /// </summary>
        public float LingCost = float.MinValue;
        /// <summary>
        /// 是否为模板
        /// </summary>
        public int IsTemplate = int.MinValue;
        /// <summary>
        /// 技能类型
        /// </summary>
        public g_emFightSkillKind Kind;
        /// <summary>
        /// 技能CD
        /// </summary>
        public float CD = float.MinValue;
        /// <summary>
        /// 技能吟唱时间
        /// </summary>
        public float SingTime = float.MinValue;

        /// <summary>
        /// SingAni and CastAni have no default in _Base.
        /// </summary>
        public string SingAni;
        public string CastAni;
        /// <summary>
        /// 技能目标范围,可以有多个，用逗号分开
        /// </summary>
        public string SelectType;
        /// <summary>
        /// 技能目标阵营
        /// </summary>
        public g_emFightSkillTargetTeam TargetCamp;
        /// <summary>
        /// 取目标选择范围的方式
        /// </summary>
        public g_emSkillShape Shape;
        //弹道ID,没有表示就在旁边发动，无需弹道
        public int MissileEffect = int.MinValue;
        //中弹效果ID;
        public int HitEffect = int.MinValue;
        //爆炸ID;
        public int BombEffect = int.MinValue;
        //技能数据
        public FightSkillEffects Effect;
        public MissileData Missile;
        /// <summary>
        /// Like the fields above, these start at the unset sentinel, and _Base sets each of them to
        /// 0.
        /// </summary>
        public float Value = float.MinValue;
        public float Value2 = float.MinValue;
        public float Radius = float.MinValue;
        public int NormalAtk = int.MinValue;

        /// <summary>
        /// Icon paths indexed by the numeric value of Kind; entry 0 holds no path.
        /// </summary>
        [XmlIgnore]
        //这一段是固定的
        private static string[] FightSkillIcon = new string[]{
            "",
            "res/Sprs/ui/icon_shanghaizengqiang01",
            "res/Sprs/ui/icon_huifuzengqiang01",
            "res/Sprs/ui/icon_feijianzengqiang01",
            "res/Sprs/ui/icon_fashuzengqiang01",
            "res/Sprs/ui/icon_hudunzengqiang01" };

        public string GetIcon()
        {
            // Kind must convert to an int from 0 to 5; any other value makes the array index throw
            // IndexOutOfRangeException.
            return FightSkillIcon[(int)Kind];
        }

        /// <summary>
        /// Default skill: single target, enemy camp, "Target" selection, 1-second CD, no ling cost,
        /// no cast time, no missile or effects, shown in the UI. Element, Kind, DisplayName and
        /// Effect are left unset here.
        /// </summary>
        public static FightSkillDef _Base = new FightSkillDef
        {
            Shape = g_emSkillShape.Single,  //攻击目标方式
            CanInterrupt = 0,   //不能中断
            NormalAtk = 0,      //不是普攻

            Missile = null, //没有弹道
            Radius = 0,     //没有半径
            MissileEffect = 0,  //没有弹道特效
            HitEffect = 0,  //没有弹击特效
            BombEffect = 0, //没有爆炸特效
            ShowInUI = 1,   //显示
            LingCost = 0,   //无灵力消耗
            Value = 0,      //无技能值
            Value2 = 0,     //无技能值2
            SelectType = "Target",  //取目标为目标
            TargetCamp = g_emFightSkillTargetTeam.Enemy,    //攻击敌方
            SingTime = 0,   //无吟唱
            CD = 1,         //1秒CD
            IsTemplate = 0, //确定不是模板
            _Init = true
        };
    }

    /// <summary>
    /// Root of a skill file, e.g. &lt;FightSkills&gt;&lt;List&gt;&lt;Skill Name="A"
    /// Parent="B"&gt;…&lt;/Skill&gt;&lt;/List&gt;&lt;/FightSkills&gt;.
    /// </summary>
    [XmlRoot(ElementName = "FightSkills")]
    public class FightSkillTemplateDefs
    {
        [XmlArray("List")]
        [XmlArrayItem("Skill")]
        public List<FightSkillDef> Skills = new List<FightSkillDef>();
    }
}
