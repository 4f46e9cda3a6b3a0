/*
 * Declares the XML-mapped building definitions: what a building produces, how its drive consumes
 * stuff and items, its build mode, placement rules and many integer flags. The classes carry data
 * only. BuildingData and BuildingDriveData each pair MinValue field defaults with a static _Base
 * that holds concrete values. ItemGroup and DropItemData supply per-field defaults that are used
 * when the XML omits them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ObnoVo
{
	public class BuildingProduceMenuData
	{
		public string ThingDef;   //物体的名称
		public int Count = 1;    //同时制造的数量
	}
	public class BuildingDriveData
	{
		/// <summary>
		/// Concrete drive values, with a Duration of 10 and a rate range of 0 to 9999.
		/// </summary>
		public static BuildingDriveData _Base = new BuildingDriveData
		{
			Duration = 10f,
			DriveJustProdece = 0,
			RateMin = 0,
			RateMax = 9999,
		};
		[XmlArray("StuffCategories")]
		[XmlArrayItem("Stuff")]
		public List<StuffData> StuffCategories;
		[XmlArray("CostItems")]
		[XmlArrayItem("Item")]
		public List<ItemCostData> CostItems;
		public string DrivingTexPath;
		/// <summary>
		/// int.MinValue and float.MinValue in these fields mean the XML left them unset.
		/// </summary>
		public int CostStuffCount = int.MinValue;
		public float Duration = float.MinValue;
		public int DriveJustProdece = int.MinValue;
		public int RateMin = int.MinValue;
		public int RateMax = int.MinValue;
	}
	//建筑数据
	public class BuildingData
	{
		public enum emBuildMode
		{
			None,
			Single,         //点击生成，只生成一项
			Line,           //穿过式生成，按下后移动，生成连续的一串，并不可以取消
            Rect,            //拖拽生成矩形
        }
		/// <summary>
		/// Holds concrete values for the flag and factor fields. SnowRenderData here is (1.9, 3, 1)
		/// while the field default is Vector3.zero, and BuildMode is Single rather than the enum's
		/// first member, None.
		/// </summary>
		public static BuildingData _Base = new BuildingData
		{
			SpringFlag = 0,
			MaxCount = 9999999,
			ShowFree = 0,
			NoFengshui = 0,
			MaxWorker = 0,
			ProducePriority = 0,
            NoColour = 0,
            NoFight = 0,
			AutoUnLock = 1,
			BasePracticeEffectiveness = 1.0f,
			PracticeEffectiveness = 1.0f,
			IsFloor = 0,
			CanMakeRoom = 0,
			LeaveResourcesWhenKilled = 0,
			TerrainAffordanceNeeded = g_emTerrainType.Ground,
			RemovePriceFactor = 0.7f,
			BePackage = 0,
			RestEffectiveness = 1.0f,
			BuildMode = emBuildMode.Single,
			IsDoor = 0,
			IsRoof = 0,
			IsBed = 0,
			SelectProduceStuff = 1,
			BagDrop = 1,
			OwnerCount = 0,
			IsVirtualBuilding = 0,
            SnowRenderData = new Vector3(1.9f, 3f, 1f),
        };
		public string Perfab;                   //建造模式下产生物体的预制体
		public string HelperClass;              //建造时使用的scrips
		/// <summary>
		/// An absent element leaves the enum's first member, None.
		/// </summary>
		public emBuildMode BuildMode;           //建造的模式
		/// <summary>
		/// Many flags here are int rather than bool, so 0 and 1 are set values and int.MinValue
		/// marks an unset one.
		/// </summary>
		public int AutoUnLock = int.MinValue;         //没有建造的时候，自动生成解封建造
		public int MaxCount = int.MinValue;           //可以建造的最大数量
		public int ShowFree = int.MinValue;
		public int OwnerCount = int.MinValue;         //指定拥有者，非0的时候以拥有者的名字和头像信息建造

		public g_emTerrainType TerrainAffordanceNeeded;          //建筑的建造必须依附的地形
		public string FloorDefName;                      //必须的地板，null表示没有必须的地板,为配合Roof系统.最好的办法是设定一个代表的对象
		public int IsDoor = int.MinValue;                           //是个墙或者房子的门
		public int IsBed = int.MinValue;                        //是个床
		public int IsRoof = int.MinValue;                          //是个屋顶
		public int CanMakeRoom = int.MinValue;                             //该建筑能封住屋子
		public int IsVirtualBuilding = int.MinValue;                         //是个虚拟建筑,不能建造,比如门估
		public string WorkTexPath;                 //制作时的渲染贴图
		public string WorkAnimation;               //工作时的动画
		[XmlArray("Produces")]
		[XmlArrayItem("Produce")]
		public List<BuildingProduceMenuData> Produces;                     //生产的东西
		public int NoColour = int.MinValue;                          //不可染色
		/// <summary>
		/// Enum fields like this one have no sentinel, so an absent element gives the enum's zero
		/// value.
		/// </summary>
		public g_emProduceKind ProduceKind;        //生产的储存类型

		public int SpringFlag = int.MinValue;       //弹性控制标记
		public Vector3 SnowRenderData = Vector3.zero;      //落雪渲染相关矩阵
		public ThingBeMadeData BeMade;
		public int IsFloor = int.MinValue;                              //玩家可以像涂色一样放置
		public int MaxWorker = int.MinValue;                            //最大工人数
		public string WoodTexPath;
		public int NoFight = int.MinValue;                         //不计算战力
		public int NoFengshui = int.MinValue;                         //不需要风水
		public float RemovePriceFactor = float.MinValue;                    //拆除返还原料的比率
		public int LeaveResourcesWhenKilled = int.MinValue;             //死亡时掉落原料
		public float RestEffectiveness = float.MinValue;                    //休息的效果
		public float BasePracticeEffectiveness = float.MinValue;            //建筑修炼的效果
		public float PracticeEffectiveness = float.MinValue;                //建筑修炼的效果
		public int ProducePriority = int.MinValue;                        //生产的级别
		public int SelectProduceStuff = int.MinValue;                         //建造时的生产材料可选
		public int BagDrop = int.MinValue;

		public int BePackage = int.MinValue;                        //是像建筑能收取的资源，不用放置就能从仓储里消耗
		public g_emRoomKind RoomKind;                            //房间类型
		public BuildingDriveData Drive;
	}
	public class TagDef
	{
		/// <summary>
		/// Name and Level are read from attributes of a &lt;Tag&gt; element, as TerrainDef.Tags
		/// lists them.
		/// </summary>
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public int Level;
	}
	public class ItemGroup
	{
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public int Count;
		[XmlAttribute]
		public string Stuff;
		[XmlAttribute]
		public int MinRate;
		/// <summary>
		/// MaxRate falls back to 12 and Quality to -1 when their attributes are missing, while
		/// Count and MinRate fall back to 0.
		/// </summary>
		[XmlAttribute]
		public int MaxRate = 12;
		[XmlAttribute]
		public float Quality = -1f;
	}

	public class DropItemData
	{
		public string ThingDef;
		/// <summary>
		/// Count defaults to 1 and Rate to 1.0 when those elements are absent.
		/// </summary>
		public int Count = 1;
		public float Rate = 1.0f;
		public string Stuff;//stuff 填写品质
		public ActionCondition Condition;
	}
}
