/*
 * Lets a worker enjoy a sky-watching or similar pastime, whose type comes from the first init
 * argument. GetToilList may first walk to a random nearby cell in the activity scope, then runs a
 * ToilGetFun flagged Doing. When that toil starts it sets the doing field, which GetDesc uses to
 * pick the status text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo;

[JsonObject(MemberSerialization.OptIn)]
public class JobLookAtSky : JobBase
{
	[JsonProperty]
	private g_emFunLookSkyType looktype;

	[JsonProperty]
	private bool doing;

	/// <summary>
	/// When positive, selects the fun entry in place of the command's WorkParam1; OnInit resets it
	/// to 0.
	/// </summary>
	public int FunID;

	protected override void OnInit(params object[] objs)
	{
		doing = false;
		FunID = 0;
		looktype = (g_emFunLookSkyType)objs[0];
	}

	protected override bool OnCheckFaildCondition()
	{
		return true;
	}

	protected override List<ToilBase> GetToilList()
	{
		List<ToilBase> list = new List<ToilBase>();
		FunBase funBase = Worker.Fun.GetFunBase((FunID > 0) ? FunID : ((int)CMD.WorkParam1));
		// Only a worker in normal health walks somewhere; otherwise the pastime runs in place.
		if (Worker.HealthState == g_emNpcHealthState.Normal)
		{
			List<int> activityScope = Worker.map.GetActivityScope();
			int num = activityScope[World.RandomRange(0, activityScope.Count)];
			if (!Worker.CheckKeyStayOK(num))
			{
				num = 0;
			}
			// The random cell is used only if the worker may stay there, it lies within squared
			// distance 400 (20 cells), and a path exists.
			if (num != 0 && GridMgr.Inst.sqrDistance(num, Worker.Key) <= 400 && Worker.map.CheckPath(Worker, num, g_emPathEndMode.OnPos, false, true) > 0)
			{
				list.Add(ToilGoto.GotoGrid(num, g_emPathEndMode.OnPos));
			}
		}
		list.Add(new ToilGetFun(funBase, looktype).SetFlag("Doing"));
		return list;
	}

	public override string GetDesc()
	{
		// Indoors, once the activity has begun, every type except ReadBook shows the ceiling text.
		if (doing && Worker.AtRoom != null && looktype != g_emFunLookSkyType.ReadBook)
		{
			return "看天花板";
		}
		return looktype switch
		{
			g_emFunLookSkyType.SunRise => "晨观日出", 
			g_emFunLookSkyType.SunDown => "暮观日落", 
			g_emFunLookSkyType.Moon => "赏月", 
			g_emFunLookSkyType.Sky => "凝神望天", 
			g_emFunLookSkyType.Star => "夜观星象", 
			g_emFunLookSkyType.Cloud => "观云卷云舒", 
			g_emFunLookSkyType.Rain => "听雨", 
			g_emFunLookSkyType.Snow => "赏雪", 
			g_emFunLookSkyType.Room => "随便看看", 
			g_emFunLookSkyType.ReadBook => "读书品卷", 
			g_emFunLookSkyType.Dance => "翩然起舞", 
			_ => "发呆", 
		};
	}

	protected override void OnLeaveJob(KStateQUnit unit)
	{
	}

	protected override void OnToilBegin(ToilBase toil)
	{
		if (toil.Flag == "Doing")
		{
			doing = true;
		}
	}

	protected override void OnEnterJob(KStateQUnit unit)
	{
	}

	protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
	{
	}
}
