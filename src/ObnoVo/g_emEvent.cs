namespace ObnoVo
{
    public enum g_emAbsorbBigKind
    {
        /// <summary>
        /// Values are explicit and not contiguous (0, 3, 4, 6), so code converting from int must
        /// not assume a 0 to 3 range.
        /// </summary>
        Free = 0,//基础
        Steal = 3,//吸元
        Wary = 4,
        Stone = 6,//深度修炼
    }
    public enum g_emAchievementCountKind
    {
        None,
        YearChange,
        SelectGong,
        DSkillLevel,
        MakeItem,
        GoldDan,
        God,
        GroundGod,
        FabaoGod,
        UseMagic,
        PartBroken,
        WeatherEnd,
        RoomFengshui,
        /// <summary>
        /// Kinds after this marker are counted ones, starting with God_Count at 1001. The kinds
        /// above it run 0 to 12. _Count ends at 1025, giving 24 counted kinds.
        /// </summary>
        _CountBegin = 1000,//以下为计数
        God_Count,
        Explore_Count,
        Dan_Count,
        Refining_Count,
        Fu_Count,
        Kill_Count,
        KillDisciple_Count,
        Food_Count,
        ArtItem_Count,
        Persuade_Count,
        Esoterica_Count,
        Die_Count,
        DiscipleDie_Count,
        RobBody_Count,
        ClosedDoor_Count,
        SeachSoul_Count,
        RobAge_Count,
        RefiningSoul_Count,
        Ghost_Count,
        RefiningBody_Count,
        Sacrifice_Count,
        Parasitic_Count,
        SchoolFabao_Count,
        FindPlace_Count,
        /// <summary>
        /// Keep this last so the counted range stays _CountBegin + 1 up to _Count - 1.
        /// </summary>
        _Count,
    }
    public enum g_emAreaSelectType
    {
        None,
    }
    public enum g_emAutoSaveType
    {
        /// <summary>
        /// No member has value 0, so default(g_emAutoSaveType) matches neither name.
        /// </summary>
        AutoBack = 1,//存档并返回
        AutoExit = 2,//存档并退出
    }
    public enum g_emBackstoryGrades
    {
        Childhood,
        Adult,
    }
    /// <summary>
    /// 行为类型，值越小越优先
    /// </summary>
    public enum g_emBehaviourKind
    {
        /// <summary>
        /// Priority follows declaration order, so inserting a member here reorders the priority of
        /// every later kind.
        /// </summary>
        Need,//需求
        Magic,//功法
        Work,//工作
        Free,//自由
    }
    public enum g_emBehaviourWorkKind
    {
        None,
        OutFire,//灭火
        Xiulian,
        Clean,
        Rest,
        Care,
        Hunting,
        Carry,
        Treat,
        Mine,
        Cooking,
        Build,
        Smithing,
        Sew,
        Handwork,
        Plant,
        Cutoff,
        FightPlant,//以上为工作界面中的工作
        /// <summary>
        /// Count is 18 and includes None at 0. Only the values up to FightPlant appear in the work
        /// screen.
        /// </summary>
        Count,
    }
    public enum g_emBiomePlaceType
    {
        Random,
        Cluster,
        Replace,
        RandomReplace,
    }
    public enum g_emBodyPartKind
    {
        None,
        Any,
        Bone,
        Flesh,
        Organ,
        Meridian,
        Body,
        Head,
    }
    public enum g_emBuildingPermission
    {
        None,
        JustRoom,
        Disciple,
        Worker,
    }
    public enum g_emBuildingState
    {
        None,
        WaitMats,//等待材料
        WaitingMats,//缺乏材料
        WaitBuild,//等待建造
        Building,//建造中
        WaitMoveHere,//等待安装
        /// <summary>
        /// Members from BuildTemplate (6) upward count as built. Everything below is still waiting
        /// or under construction.
        /// </summary>
        BuildTemplate,//以下为已建成
        Stoped,//停工
        Working,//工作
        WaitMove,//等待移动（打包中）
        /// <summary>
        /// Aliases share values with real states. A switch therefore cannot list an alias and its
        /// target together, and Enum.ToString on a shared value may return any of its names.
        /// </summary>
        Unhandled = None,
        Actived = BuildTemplate,
        Done = BuildTemplate,
        OnBuilded = BuildTemplate,
        Operate = BuildTemplate,
        WaitUpkeep = BuildTemplate,
        Complete = Working,
        Usable = Working,
        Finished = Working,
        /// <summary>
        /// Finish equals WaitMove (9), while Complete, Usable and Finished equal Working (8).
        /// </summary>
        Finish = WaitMove,
    }
    public enum g_emColliderKind
    {
        None,
        Slow,
        NoPass,
    }
    public enum g_emDamageLable
    {
        None,
        Fa,
        Jin,
        Mu,
        Shui,
        Huo,
        Tu,
        Chaos,
        Ling,
        /// <summary>
        /// InnerFlag_End is 9 and closes the list of labels above it.
        /// </summary>
        InnerFlag_End,
    }
    public enum g_emDamageSource
    {
        None,
        Attack,
        Work,
        Fire,
        Rot,
        Thunder,
    }
    public enum g_emElementKind
    {
        None,
        Jin,
        Mu,
        Shui,
        Huo,
        Tu,
        Chaos,
        Light,
        Normal,
    }
    public enum g_emElementRelation
    {
        Same,//相同
        Born,//相生
        Contrary,//相克
    }
    public enum g_emEquipType
    {
        None,
        Weapon,
        Clothes,
        Hat,
        Trousers,
        AtkFabao,
        Esoterica,
        Fu1,
        Fu2,
        Fu3,
        Fu4,
        /// <summary>
        /// Tool slots are numbered 1000 to 1006. Only the first and last have names, so the middle
        /// slots are reached by number. Max follows at 1007, and MaxType and Other share that
        /// value.
        /// </summary>
        Tool1 = 1000,
        Tool7 = 1006,
        Max,
        MaxType = Max,
        Other = Max,
    }
    public enum g_emEsotericaType
    {
        None,
    }
    public enum g_emEsotericaUnitKind
    {
        Property,
        SkillExp,
        Flag,
        Dan,
        Spell,
        FiveBase,
        FightSkill,
    }
    /// <summary>
    /// Values are implicit, so inserting a member renumbers every event after it.
    /// </summary>
    public enum g_emEvent
    {
        None,
        TestEvent,
        NpcPutDown,//npc放到别人身边
        FristMeet,//第一次遇见
        ModifierMood,//修改心情
        ModifierFavour,//修改好感
        SelectNpc,//选择了NPC
        DayChange,//日期改变
        NpcSleepBeDisturbed,//睡眠中被打扰了
        NpcHealthChanged,//npc状态变化
        NpcDeath,//死亡变更
        ThingUpdate,//单个物件每次update
        AreaUpdate,//更新所有areaview
        BagUpdate,//npc 背包变化
        ThingUpdateGridKey,//物体的gridkey变化
        ModifierEvent,//出现奇遇事件
        NpcPropertyChange,//npc属性变化
        NpcPracticeChange,//npc修行变化
        UpdateMainMenuThingInfo,//更新头像信息
        UpdateFrame,//更新
        EquipUpdate,//装备更新
        SpreadChange,//扩散更新
        UpdateNpcView,//外观更换
        UpdateNpcWeapon,//武器更新
        FightBodyBeHit,//被打打中

        UpdateSchool,
        GameSpeedChange,
        SecretUpdate,
        PlaceUpdate,
        NpcBeKick,
        NpcDefection,
        IndividualEnter,
        IndividualLeave,
        IndividualApply,
        IndividualUpdate,
        BagBegUpdate,
        WeatherUpdate,
        /// <summary>
        /// Raised by WorldWarehouse.Step once per changed item, with the item name as the argument.
        /// </summary>
        WarehouseItemChange,
        BuildingAddTask,
        AddMsg,
        ShowNpcInfoUI,
        NpcSlotChanged,
        EsotericaChanged,
        UpdateThingHUD,
        HotKey,
        TaskUpdate,
        NpcGod,
        WillFightBodyBeHit,
    }
    /// <summary>
    /// 事件类型
    /// </summary>
    public enum g_emExploreKind
    {
        None,
        Free, //自由探险
        Join, //拉队友
        Story, //小故事
        GoodFight, //精英战斗
        BadFight,//普通战斗
        Visit, //拜访
        Treasure,//发现资源
        Find,//发现奇遇事件
        City,//拜访
        HighFind,//发现高级奇遇事件
        Secret,//隐藏剧情
        Story_Cold,//冰天雪地小故事
        Find_Cold,//冰天雪地发现奇遇事件,
        HighFind_Cold,//冰天雪地发现高级奇遇事件,
        Secret_Cold,//冰天雪地隐藏剧情,
        //修炼
        Story_XiuLian_Jin,
        Story_XiuLian_Mu,
        Story_XiuLian_Shui,
        Story_XiuLian_Huo,
        Story_XiuLian_Tu,
        HighFind_Jin,
        HighFind_Mu,
        HighFind_Shui,
        HighFind_Huo,
        HighFind_Tu,
        Story_QiSha,
        Story_MuBai,
        Story_JianZhong,
        Story_YiJieLieFeng,
        //宝藏
        BaoZang_DengXian,
        BaoZang_FeiLei,
        BaoZang_YuJingTan,
        BaoZang_XieDiLing,
        BaoZang_TaoHuaZhang,
        BaoZang_ChiLianYuan,
        BaoZang_LiHenHai,
        BaoZang_YuLun,
        BaoZang_XuanKong,
        BaoZang_QingLianShan,
        //灵物  
        LingWu_DanXia,
        LingWu_JiuHua1,
        LingWu_JiuHua2,
        LingWu_LongHu,
    }
    public enum g_emFeatureType
    {
        Normal = 0,
        Backstory = 1
    }
    public enum g_emFengshuiRank
    {
        None,
        Best,
        VeryGood,
        Good,
        Normal,
        Bad,
        VeryBad,
        Worst
    }
    public enum g_emFunLookSkyType
    {
        None,
        Room,
        SunRise,
        SunDown,
        Moon,
        Star,
        Cloud,
        Sky,
        Rain,
        Snow,
        ReadBook,
        Dance,
    }

    public enum g_emFunProduceType
    {
        None,
        Music,
        Painting,
        Chess,
        Poem,
    }

    public enum g_emGameEventKind
    {
        None,
        General,
        Dangerous,
        Serious
    }
    public enum g_emGameMode
    {
        Normal,
        HardCore,
        Challenge,
        Build,
        /// <summary>
        /// Trial has the same value as Normal, so a Trial game cannot be told apart from a Normal
        /// one by this enum alone.
        /// </summary>
        Trial = Normal,
    }

    public enum g_emGongBottleNeckType
    {
        None,
        Chance,
        Explore,
        Work,
        Gold,
        Thunder,
        God,
        Die
    }

    /// <summary>
    /// 劫难
    /// </summary>
    public enum g_emGongJieNan
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 身遇
        /// </summary>
        Shenyu,
        /// <summary>
        /// 真坎
        /// </summary>
        Zhenkong,
        /// <summary>
        /// 蕙橛
        /// </summary>
        Huangu,
    }

    public enum g_emGongStageLevel
    {
        None,
        Qi,
        Dan1,
        Dan2,//先天一口丹
        God,
        God2,
    }
    /// <summary>
    /// 地图方向
    /// </summary>
    public enum g_emGridDir
    {
        /// <summary>
        /// Null is 0, the default. The four straight directions come before the diagonals.
        /// </summary>
        Null,
        Up,
        Right,
        Down,
        Left,
        LeftUp,
        LeftDown,
        RightUp,
        RightDown,
    }

    public enum g_emHarvestTag
    {
        None,
        SquatCollection,//蹲下采集
        StandCollection,//站立采集
        Harvest,//站立采集
        Cut,
        Dig,
        Slaughter,
        Open,
    }
    public enum g_emHealthFunction
    {
        None,
        Pain,//疼痛
        Consciousness,//意识
        Meridian,//经脉
        Movement,//活动
        Operation,
        Feeling,
    }
    public enum g_emHelpType
    {
        /// <summary>
        /// Values are explicit and gapped (1, 3, 10), and there is no 0 member.
        /// </summary>
        Begger = 1,
        Vistor = 3,
        Watcher = 10,
    }
    public enum g_emIndividualCommandTargetType
    {
        Pos,
        WalkAble,
        Npc,
        Item,
        Building
    }
    public enum g_emIndividualCommandType
    {
        None,
        BrokenNeck,//扭断脖子
        EatItem,//吃东西 
        EquipItem,//装备物件
        Attack,//攻击
        CastSkill,//施放技能
        RefiningFabao,//炼制法宝
        Teach,//传授修为经验与悟道
        RefiningDan,//炼制丹药
        Bury,//掩埋成功后变成位置不可走
        MoveNpc,
        PaintCharm,//画符
        ItemShelf,//架位上架，把东西放上去
        ItemShelfFabo,//法宝架上架
        BrokenGodNeck,//破境捏断脖子
        MulAttack,//群攻击
        /// <summary>
        /// Marks the start of the second command range: RobBodyLow at 1001 through RebornSelf at
        /// 1021, closed by _MAGIC_END at 1022.
        /// </summary>
        _MAGICBEGIN=1000,//这个定义之后的
        RobBodyLow=1001,//与低于10级的夺舍
        RobBodyHigh=1002,//与高于10级的交换身体
        NpcWithSelf=1003,//角色与大道者的神识交换
        Npc=1004,//角色与无道者的神识交换
        NormalNpc=1005,//角色与平民的神识交换
        NormalNpcRace=1006,//与异变平民的神识交换
        NormalRaceSexNpc=1007,//与同性同种族的神识交换
        Plant=1008,//植物cmd/*先不用;*/
        DieStay=1009,//尸体处理cmd/*先不用;*/
        CloseDoor=1010,//门cmd/*先不用;*/
        /// <summary>
        /// Values continue implicitly from CloseDoor, so AbsorbLing is 1011.
        /// </summary>
        AbsorbLing,//生物吸灵/*先不用;*/
        AbsorbLing_Live,//活物吸灵/*先不用;*/
        AbsorbLing_Body,//尸体吸灵/*先不用;*/
        AbsorbLing_Thing,//世间吸灵/*先不用;*/
        AbsorbLing_Item,//物品吸灵完毕后转化为一般物品/*先不用;*/
        BuildPuppet,//建造傀儡
        MakePuppet,//产生傀儡
        MakeSoulCrystal,//产生灵魂晶
        SoulCrystalYouPowerUp,//形照晶增加寄身傀儡道体cmt/*先不用;*/
        SoulCrystalLingPowerUp,//嗔痴晶增加最大神念cmt/*先不用;*/
        RebornSelf,//重塑傀儡化为寄身傀儡cmt
        _MAGIC_END,
    }
    public enum g_emItemKind
    {
        None,
        Material,
        Equipment,
        Consumable,//可消耗
        Practice,//修炼道具
        /// <summary>
        /// Count is 6, one past Practice.
        /// </summary>
        Count
    }


    public enum g_emItemLable
    {
        /// <summary>
        /// None means no label, and AddItemNeed then skips the label need.
        /// </summary>
        None,
        Wood,//木头
        WoodBlock,//木头加工块
        Rock,
        RockBlock,
        Metal,//金属
        Plant,
        PlantProduct,
        Ingredient,
        Meat,//肉
        Leather,//皮
        Cloth,
        Bone,
        Weapon,
        FightFabao,//战斗法宝
        TreasureFabao,//炼宝法宝/先不用;
        Hat,
        Clothes,
        Trousers,
        /// <summary>
        /// WorldWarehouse.FoodCount reads the stock total of this label.
        /// </summary>
        Food,//食物
        Drug,
        Dan,//丹药
        Spell,
        Tool,
        MetalBlock,
        Esoterica,//秘籍
        LeftoverMaterial,//炼制道灰
        SpellPaper,//符纸
        LingStone,//通用灵石
        Garbage,
        SoulCrystal,//灵魂晶
        Corpse,//尸体
        /// <summary>
        /// Corpse is 31 and Other is fixed at 100, so new labels fit in between without moving
        /// Other.
        /// </summary>
        Other = 100,
    }
    public enum g_emJobCondition
    {
        None,
        Ongoing,//进行中
        Succeeded,//成功
        Interrupt,//中断
        Errored,//失败
    }
    public enum g_emJobToilState
    {
        Pause,//暂停
        Runing,//运行
        Succeeded,//完成成功
        Interrupt,//中断
    }
    /// <summary>
    /// 魔性
    /// </summary>
    public enum g_emMagicKind
    {
        None,
        Good,//正向
        Bad,//在心
        VeryBad,//已入
    }
    /// <summary>
    /// 地图环境
    /// </summary>
    public enum g_emMapEffectKind
    {
        Light,
        Tempture,
        Ling,
        LingAddion,
        Fertility,
        Beauty,
        MoveLock,
        Jin,
        Mu,
        Shui,
        Huo,
        Tu,
        Chaos,
        /// <summary>
        /// ZFail is 13, right after Chaos.
        /// </summary>
        ZFail,//以下不受房间阻隔
        /// <summary>
        /// ElLight equals Jin (7). The five elements are ElLight to ElLight + 4, Jin through Tu.
        /// </summary>
        ElLight = Jin,//五行起点
    }

    /// <summary>
    /// 地图属性
    /// </summary>
    public enum g_emMapProperty
    {
        None,
        IntensityOfFire,//火势
        LightAddP,//光影
        TempAddV,//温度
        FertilityAddP,//肥沃
        LingAddtionAddV,//灵气加成
        JinAddP,//金属性
        MuAddP,//木属性
        ShuiAddP,//水属性
        HuoAddP,//火属性
        TuAddP,//土属性
        LoveRate,//感受(燃料产物状态)
        NoneBroken,//无属性破败
        JinBroken,//金破败
        MuBroken,//木破败
        ShuiBroken,//水破败
        HuoBroken,//火破败
        TuBroken,//土破败
        ChaosBroken,//混元破败
        EnvironmentDiseaseAddP,//环境疾病
        /// <summary>
        /// weathlighting equals NoneBroken (12). Adding a g_emElementKind value gives that
        /// element's entry: Jin 1 gives 13 JinBroken, Tu 5 gives 17 TuBroken, and Chaos 6 gives 18
        /// ChaosBroken.
        /// </summary>
        weathlighting = NoneBroken,//加上五行即该五行的破败
    }
    public enum g_emMiniHelpType
    {
        Meet = 7,
    }
    public enum g_emModifierType
    {
        Normal,
        Area,//范围
    }
    public enum g_emMouseOnMap
    {
        OnMapClick,
        OnMapDragBegin,
        OnMapDraging,
        OnMapDragEnd
    }
    public enum g_emMsgCmd
    {
        Vistor_Accept = 40,
        Vistor_Reject = 41,
    }
    public enum g_emMsgKind
    {
        CraftSuccess = 35,
        CraftFail = 36,
    }
    /// <summary>
    /// 需求类型
    /// </summary>
    public enum g_emNeedType
    {
        None,
        Food,
        Water,
        Rest,
        Fun,
        Practice,
        MindState,
        Demons,
    }
    /// <summary>
    /// 修行能量的等级(PracticeNeed.GetLevel)
    /// </summary>
    public enum g_PracticeLevel
    {
        None,
        Full,
        Weak,
        Empty,
    }
    public enum g_emNpcAniIdleKind
    {
        None,
        Water,
        Fight,//拳套战斗
        RH_Fight,//右手战斗
        DB_Fight,//双刀战斗
        BOW_FIGHT,//弓战斗
    }
    public enum g_emNpcAniKind
    {
        Idle,
        Move
    }
    public enum g_emNpcBasePropertyType
    {
        Perception,//感知
        Physique,//体魄
        Charisma,//魅力
        Intelligence,//智慧
        Luck,//气运
        /// <summary>
        /// _FUNCTIONBEGIN is 5 and serves only as a divider. Base properties run 0 to 4 and
        /// function properties 6 to 11, so arrays sized by Count (12) hold an unused slot 5.
        /// </summary>
        _FUNCTIONBEGIN,//以下属性是功能属性
        /// <summary>
        /// Pain through Feeling are 6 to 11 here and 1 to 6 in g_emHealthFunction, a fixed offset
        /// of 5.
        /// </summary>
        Pain,//疼痛
        Consciousness,//意识
        Meridian,//经脉
        Movement,//活动
        Operation,//操刀
        Feeling,//感受
        //以上属性是功能属性
        Count, //数量
        /// <summary>
        /// PR is the divider, Happiness shares Pain (6), and All and Sense_Normal both equal Count.
        /// </summary>
        PR = _FUNCTIONBEGIN,
        Happiness = Pain,
        All = Count,
        Sense_Normal = Count,
    }
    public enum g_emNpcBodyType
    {
        None,
        Normal,
        Strong,
        Big,
    }
    /// <summary>
    /// 阵营
    /// </summary>
    public enum g_emNpcCamp
    {
        None,
        Player,
        Friend,
        Enemy,
    }
    /// <summary>
    /// 搬运类型
    /// </summary>
    public enum g_emNpcCarryKind
    {
        None, //没有
        Thing, //搬物件
        Npc,//搬人
        Water,//搬运水
        Explore,//探险物
        BodyPuppet,//寄身傀儡
    }
    /// <summary>
    /// 状态，复数，比如之前是倒下，现在死亡，那么即为 倒下 死亡
    /// </summary>
    [System.Flags]
    public enum g_emNpcHealthState
    {
        /// <summary>
        /// These are flag values with 1 unused and Normal at 0, so states combine by OR, e.g.
        /// Downed | Dying = 10. HasFlag(Normal) is always true, so test Normal by equality.
        /// </summary>
        Normal = 0,//正常状态
        Downed = 2,//倒下
        Coma = 4,//昏迷
        Dying = 8,//垂死
        Demon = 16,//入魔
        Health = Normal,
        Healthy = Normal,
        OK = Normal,
    }
    public enum g_emNpcInteractiveKind
    {
        None,
        SayHello,//打招呼初识
        Talk,//友好互动
        DeepTalk,//深入交谈
        Neglect,
        Quarrel,//吵架
        Insult,//侮辱/挑衅
        Fight,
        /// <summary>
        /// _LIKE (8) and _LOVE (11) are dividers between interaction tiers, not interactions.
        /// </summary>
        _LIKE,//分界线
        Declaration,//表白
        Amuse,//娱乐
        BeDeclaration,
        _LOVE,
        Intimacy,//亲密
        Tenderness,//温柔
    }
    public enum g_emNpcMoodTypuNew
    {
        NMT_AllPositive = 1,
        NMT_AllNegative = 2,
    }
    public enum g_emNpcProperty
    {
        LingAbsorbSpeed,
        DeepPracticeSpeedSpecialCoefficient,
        BasepracticeSpeedCoefficient,
    }
    public enum g_emNpcRaceType
    {
        Animal,
        Monster,
        Wisdom,
        Puppet,
        Special,
        /// <summary>
        /// Beast and Normal alias Animal (0), and Berserker aliases Monster (1).
        /// </summary>
        Beast = Animal,
        Normal = Animal,
        Berserker = Monster,
    }

    /// <summary>
    /// 阶位划分
    /// </summary>
    public enum g_emNpcRank
    {
        /// <summary>
        /// 平民
        /// </summary>
        Normal,
        /// <summary>
        /// 劳役
        /// </summary>
        Worker,
        /// <summary>
        /// 弟子
        /// </summary>
        Disciple,
        /// <summary>
        /// 记名弟子
        /// </summary>
        Joiner,
        /// <summary>
        /// 访客
        /// </summary>
        Visator,
        /// <summary>
        /// None shares 0 with Normal, so "no limit" and the plain rank are the same value.
        /// </summary>
        None = Normal,//不限
    }

    public enum g_emNpcRelationType
    {
        Positive = 1,
        Negative = 2,
    }
    /// <summary>
    /// 贫富阶层
    /// </summary>
    public enum g_emNpcRichLable
    {
        Poorest,
        Poor,
        Normal,
        Rich,
        Richest,
        /// <summary>
        /// Lower and Low alias Poorest (0) and Poor (1).
        /// </summary>
        Lower = Poorest,
        Low = Poor,
    }
    public enum g_emNpcSex
    {
        None,
        Male,
        Female,
    }

    /// <summary>
    /// 技能类型
    /// </summary>
    public enum g_emNpcSkillType
    {
        None,
        Fight,//战斗( 自带)
        Qi,//修心
        SocialContact,//社交(自带)
        Medicine,//医术(自带)
        Cooking,//烹饪(自带)
        Building,//建造
        Farming,//农耕
        Mining,//采矿
        Art,//艺术
        Manual,//手工
        DouFa,//斗法
        DanQi,//道气
        Fabao,//法宝
        FightSkill,//功法
        Barrier,//阵法
        /// <summary>
        /// _Count is 16, and Count and NUM are the same value.
        /// </summary>
        _Count,
        Count = _Count,
        NUM = _Count,
    }

    public enum g_emNpcSpecailFlag
    {
        None,//无
        FLAG_NOMAGIC,
        FLAG_FIGHTHIDE,
        FLAG_LEFTHANDED,
        FLAG_LAME,//残疾
        FLAG_OPPOSITESEXANI_M,
        FLAG_OPPOSITESEXANI_F,
        FLAG_HAVEUMBRELLA,
        FLAG_CANNOT_UNEQUPT,
        FLAG_DISSATISFACTION,
        FLAG_BASEPRACTICE,
        FLAG_NEGATIVETIME,
        FLAG_NONEED,
        FLAG_MAGICDAMAGE,//魔的伤害
        FLAG_NOCOMMUNICATE,
        FLAG_NOMOOD,
        FLAG_MAGIC,
        FLAG_NOTNEGATIVE,
        FLAG_ISVISTOR,
        FLAG_Healing_Damage,//特殊治疗 伤害
        FLAG_Healing_Physique,//特殊治疗 体魄
        FLAG_Healing_Intelligence,//特殊治疗 智慧
        FLAG_Healing_Charisma,//特殊治疗  魅力
        FLAG_Healing_Perception,//特殊治疗  感知
        FLAG_AbsorbGong_5,
        FLAG_AbsorbGong_6,
        FLAG_AbsorbGong_9,//在妖王之上的时候吸收灵魄时增加的能力上限FLAG_AbsorbGongBig
        FLAG_SACRIFICIAL,
        FLAG_NOLING,//无灵魂属性 无视妖王道体技能效果
        FLAG_TREATSLEEP,
        FLAG_RUNAWAY,
        FLAG_FLYGAWALY,
        FLAG_PRACTICEDIE,
        FLAG_SeachSoul,//这个npc能够被寻找道讯
        FLAG_MAGICING,//魔宗中
        FLAG_NoDemon,//不入魔
        FLAG_ANIMAL_LEAVEMAP,//动物离开地图
        FLAG_FREEPATH,
        FLAG_PRACTIVING,
        FLAG_THUNDERING,
        FLAG_ISFREE,
        FLAG_NOFIGHT,
        FLAG_DROPSOULCRYSTAL,

        FLAG_ISTEACHER,//这个npc是老师了
        FLAG_BEPICK,
        FLAG_NOTRUNAWAY,
        FLAG_FLAG,
        FLAG_NOSLEEP,//不需要睡眠
        FLAG_NYFOLLOW,//纳鸢宅孤灵被召唤来的时候，需要跟随纳鸢宅主来到宅子

        /// <summary>
        /// Members below 10000 are on/off flags. From 10001 on they are keyed values such as
        /// counters and bound UIDs. _Other at 100000 lies beyond both ranges.
        /// </summary>
        _FLAGEND = 10000,
        SkillSing = 10001,//施放中
        OutFireCount = 10002,//已拉出火源数
        CarryKind = 10003,//搬运类型
        HelperType = 10004,//帮忙类型
        WaitHelping = 10005,//待帮忙
        LostHand = 10006,//手丢失了
        LostEye = 10007,//眼睛丢失了
        WaitReceive = 10008,//等待接纳
        MapExploring = 10009,//正在探索地图（来源于目标信息）飞升修炼那里有用到
        WorkBroken = 10010,//过程中断，防止npc搬运过程中切换指令后，会直接跳过造成最后一次任务才结算
        BrokenNeck = 10011,//断了脖子
        WaitDefection = 10012,//待叛变
        NpcBindPuppet = 10013,//绑定的傀儡UID
        PuppetBindNpc = 10014,//绑定的npcUID如果是0则是不绑定npc
        TeachFlag = 10015,//教导的标识
        PuppetFrom = 10016,//来自于哪个npc如果是0则是不绑定来源
        NoFood = 10017,//缺少食物的次数
        _Other = 100000,
    }
    public enum g_emNpcSpecailFlagState
    {
        Execute = 2,
    }
    public enum g_emParticalEffectType
    {
        BoltHit = 10002,
    }
    public enum g_emPassOnKind
    {
        Bone = 1,
        Sex = 2,
    }
    /// <summary>
    /// 结束模式
    /// </summary>
    public enum g_emPathEndMode
    {
        None,
        OnPos,//完全接触时
        Touch,//刚碰到之前
        TouchOnly,//只有碰到时
        AroundTouchOnly,
        Immediately,//立即结束
        Start,//不检查路径
        /// <summary>
        /// TouchAble and AroundRoundBase are aliases of Touch and AroundTouchOnly.
        /// </summary>
        TouchAble = Touch,
        AroundRoundBase = AroundTouchOnly,
    }

    public enum g_emPlantKind
    {
        None,
        HighPlant,//>100
        LowPlant,//100以下
        Mine,
        Object,//物件
    }
    /// <summary>
    /// 植物当前状态
    /// </summary>
    public enum g_emPlantState
    {
        Hide,
        Growing,//生长
        Riping,//成熟
        Riped,//熟透
        Wither,//枯萎
        HarvestedDie,//被收获
        FireDie,//火烧死
        Free,
        ReadyHarvest,
        /// <summary>
        /// Blossom and Mature are aliases of Riped (3).
        /// </summary>
        Blossom = Riped,
        Mature = Riped,
    }
    [System.Flags]
    public enum g_emPlantWitherReason
    {
        /// <summary>
        /// Reasons combine as flags, with 1 unused. Ling | Fertility gives 12.
        /// </summary>
        None,
        /// <summary>
        /// 感受不适应
        /// </summary>
        Temp = 2,
        /// <summary>
        /// 灵气不够
        /// </summary>
        Ling = 4,
        /// <summary>
        /// 肥力不够
        /// </summary>
        Fertility = 8,
        /// <summary>
        /// 不适应当前环境
        /// </summary>
        Sesson = 16
    }


    public enum g_emPracticeBehaviourKind
    {
        None,
        /// <summary>
        /// 修炼
        /// </summary>
        Practice,
        /// <summary>
        /// 静思
        /// </summary>
        Quiet,
        /// <summary>
        /// 练习功法
        /// </summary>
        Skill,//技能
    }
    public enum g_emPracticeResourceType
    {
        None,
        /// <summary>
        /// 灵材类型
        /// </summary>
        Ling,
        /// <summary>
        /// 经验材料
        /// </summary>
        Experience,
        /// <summary>
        /// 悟性材料
        /// </summary>
        Understand,
        /// <summary>
        /// 境界
        /// </summary>
        Stage,
        /// <summary>
        /// 年龄
        /// </summary>
        Age
    }
    public enum g_emPrestigeRank
    {
        None,
        /// <summary>
        /// 赫赫声名
        /// </summary>
        Rank13=4,
        /// <summary>
        /// 如雷贯耳
        /// </summary>
        Rank12=3,
        /// <summary>
        /// 颇负盛名
        /// </summary>
        Rank11=2,
        /// <summary>
        /// 小有名气
        /// </summary>
        Rank0=1,
        /// <summary>
        /// 街巷风闻
        /// </summary>
        Rank01=-1,
        /// <summary>
        /// 恶贯满盈
        /// </summary>
        Rank21=-2,
        /// <summary>
        /// 臭名昭著
        /// </summary>
        Rank22=-3,
        /// <summary>
        /// 遗臭万年
        /// </summary>
        Rank23=-4,
        Illustrious = Rank12,
        Notorious = Rank22,
    }
    public enum g_emProduceKind
    {
        None,
        Cooking,//烹饪
        Smithing,//锻造
        Handwork,//手工
        Sew,//针线
        StoneWork,//石工
        DrugProduct,//提取药品
        CutWood,//切
        RefiningDan, //炼丹
    }

    public enum g_emRelationLevel
    {
        None,
        School,//同宗
        Practice2,//家族如父亲儿子
        Practice1,//家族如兄弟；如父亲儿子第二代
        Family2,
        Friend,//朋友
        Fancy,
        Lover,
        Enemy,
        Family1,//亲戚
        /// <summary>
        /// Normal is an alias of None (0).
        /// </summary>
        Normal = None,
    }

    public enum g_emReplayDataType
    {
        MouseOnMap,
        ChangeMode,//切换模块
        BuildingProduce,//建筑生产
        ThingBnt,//物件按钮
        NpcJob,//npc职业
        SchoolPlan,//计划内容，目前是零时数据，通过调整事件的触发时间去触发
        PlantArea,//种植区域
        StorageArea,//储藏区域

        NpcRandom,//npc随机性
    }
    [System.Flags]
    public enum g_emRoomKind
    {
        /// <summary>
        /// Room kinds combine as flags, e.g. BedRoom | Kitchen = 66.
        /// </summary>
        None=0,
        BedRoom=2,//卧室
        AncestorRoom=4,//祠堂
        WorkRoom=8,//工房
        BaoRoom=16,//宝物房
        DanRoom=32,//炼丹室
        Kitchen=64,//厨房
        StorageRoom=128,//储物室
    }
    public enum g_emSchoolData
    {
        NumWorker,//劳役数量
        NumDisciple,//弟子数量
        NumDie,//死亡
        KillNormal,//杀普通
        KillDisciple,//杀弟子
        Help,//帮忙
        Explore,//探索
        FoundPlace,//发现桃源
        FoundEsoterica,//发现秘籍
        Fabao,//法宝
        Danyao,//丹药
        Fu,//符箓
        Magic,//魔宗
        WaitReceive,
        WaitAccept,
    }

    /// <summary>
    /// 宗门层次
    /// </summary>
    public enum g_emSchoolLevel
    {
        None,
        /// <summary>
        /// 寨
        /// </summary>
        Zhai,
        /// <summary>
        /// 土/派
        /// </summary>
        Pai,
        /// <summary>
        /// 洞
        /// </summary>
        Dong
    }
    /// <summary>
    /// 四季
    /// </summary>
    public enum g_emSeason
    {
        None,
        Spring,
        Summer,
        Autumn,
        Winter,
    }
    public enum g_emSelectThingSort
    {
        None,
        Npc,//npc
        Item,//物品
        Building,//建筑
        Plant,//植物
        StorageSpace,//所有储物空间
        PlantSpace,//所有的种植空间
        RoomSpace,//所有的房间空间
        VBuilding,//虚拟建筑
        /// <summary>
        /// Count is 9, one past VBuilding.
        /// </summary>
        Count,
    }
    public enum g_emSpreadKind
    {
        None,
        /// <summary>
        /// 火
        /// </summary>
        Fire,
        /// <summary>
        /// Count is 2, one past Fire.
        /// </summary>
        Count
    }
    [System.Flags]
    public enum g_emTerrainType
    {
        None,
        Ground = 2,//陆地
        DepthWater = 4,//深水
        ShallowWater = 8,//浅水
        Floor = 16,
        /// <summary>
        /// Water is 12, covering both water bits. HasFlag(Water) needs both bits, so test (t &amp;
        /// Water) != 0 to match any water. GroundShallowWater is 10.
        /// </summary>
        Water = DepthWater + ShallowWater,
        GroundShallowWater = Ground + ShallowWater,
    }
    /// <summary>
    /// 区域存在基础
    /// </summary>
    public enum g_emThingColliderUnit
    {
        /// <summary>
        /// Combined members are sums of Base 1, EmptyCenter 2 and EmptyWorkspace 4. For example,
        /// Base_Workspace 5 = 1 + 4, and Base_Center_Workspace_ 7 has all three.
        /// </summary>
        Empty,//是空
        Base,//有对应地图阻塞层
        EmptyCenter,//是基础阻挡
        EmptyWorkspace = 4,//是工作空间

        Base_Center = 3,//阻挡基础与工作空间
        Base_Workspace = 5,
        Center_Workspace = 6,
        Base_Center_Workspace_ = 7,
    }
    /// <summary>
    /// 方向
    /// </summary>
    public enum g_emThingDir
    {
        None,
        Up,
        Right,
        Down,
        Left
    }
    /// <summary>
    /// 游戏中的物体类型，用于区分npc和物品
    /// </summary>
    public enum g_emThingType
    {
        None,
        Npc,
        Item,
        Plant,
        Building,
        Space,
        CMD,
    }
    public enum g_emTileMapType
    {
        TerrainUnder,
        TerrainTop,
        FloorEdge,
        Floor,
        FloorSnow,
        Area,
        PlantBuildingEdge,
        PlantBuilding,
        PlantBuildingTop,
        PlantBuildingRoof,
        LightObs,
        FogObs,
        MissileObs,
        Ling,
        SelectUI,
        BuildingUI,
        BuildingShowUI,
        BuildingShow,
        PathObs,
        TerrainDetail,


    }
    public enum g_emTimePlanning
    {
        None,
        Sleep,
        Eat,
        Practice,//修炼
        Count,
        /// <summary>
        /// Leisure shares 0 with None, and Count is 4.
        /// </summary>
        Leisure = None,
    }
    public enum g_emUICommandType
    {
        Log,//砍伐
        Mine,//挖矿
        Cutoff,//采集
        Harvest,//收获
        Dismantle,//拆除
        AreaStorage,//储存区域
        AreaPlant,//种植区域
        DiscipleAreaPlant,//弟子种植区域

        RemoveFloor,//删除地板
        RemoveStorageArea,//删除储存区域
        RemovePlantArea,//删除种植区域
        RemoveDiscipleAreaPlant,//弟子种植区域
        CancelCMD,//取消指令 
        Explore,//探险
        OutFire,//拉出火源
        Hunting,//围猎
        Melting//融合
    }
    public enum g_emUILogicMode
    {
        None,
        Select,
        Command,
        Build,
        Area,
        IndividualCommand,
    }
    public enum g_emUnlockPlaceType
    {
        UnLock = 1,
        Lock = 2,
    }
    public enum g_emWalkerCmd
    {
        Disciple,
        GiveHelp,
        Kick,
        KeepStay,
    }
    public enum g_emWalkType
    {
        Obstacle,
        Walkable,
    }
    public enum g_emWeaponKind
    {
        None,
        Sword,
        Spear,
        Glove,
        Bow,
        Double
    }
    public enum g_emWeatherID
    {
        SunnyDay,
    }
    public enum g_emWeatherKind
    {
        None,
        Rain,
        Snow,
        Hail,
        SandMist,
    }
}
