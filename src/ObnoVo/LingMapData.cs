/*
 * Tracks a sparse per-cell ling value, where source cells are held at a set level and other cells
 * decay and spread into neighbours that hold less. UpdateLQ walks the grid a slice per call and
 * runs UpdateLingUnit on each cell. That method moves value outward, lets qualifying things and
 * disciple NPCs on a neighbour absorb some, and paints the cell into the ling texture, which is
 * applied once a full pass ends. Init must run before the other methods because it creates m_cLQ.
 * Saves store values as integers, loading caps them, and AfterLoad runs one draw-only pass.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo{
	[JsonObject(MemberSerialization.OptIn)]
	public class LingMapData:SLClassDataAddion<SL_LingData>{
	
		/// <summary>
		/// Filled on first use by the map property.
		/// </summary>
		private Map _map; 
		[JsonProperty]
		private int mid=0;
		/// <summary>
		/// Maps each id returned by AddLingSource to the key list it was given; the list object
		/// itself is stored, not a copy.
		/// </summary>
		[JsonProperty]
		private Dictionary<int, List<int>> m_mapSource=new Dictionary<int, List<int>>();
	
		public GridManagerEx<LQData>m_cLQ;
		
		/// <summary>
		/// NPC ids that have already absorbed ling in the current pass, so each NPC gains only once
		/// per pass; cleared when a pass completes.
		/// </summary>
		private List<int>m_lisNpcGetLing=new List<int>();
		
		/// <summary>
		/// Index of the last cell processed; -1 marks the boundary between passes.
		/// </summary>
		private int curPoint = -1;
		private float m_fUpdateTime = 0;
		private float m_fLastUpdateTime = 0.2f;
		/// <summary>
		/// Set after the first full pass; from then on only lit cells are redrawn, and in teach
		/// mode UpdateLQ stops working.
		/// </summary>
		private bool fristShow = false;
		public LingMapData()
		{

		}

		private Map map
		{
			get
			{
				if (_map == null)
				{
					_map = World.Instance.map;
				}
				return _map;
			}
		}
		
		
		
		/// <summary>
		/// The size arguments are not read; any existing cell data is discarded.
		/// </summary>
		public void Init(int w,int h)
		{
			m_cLQ=new GridManagerEx<LQData>();
		}

		public List<int> GetAllLing()
		{
			return m_cLQ.GetExistDataKeys();
		}
		
		
		
		public class LQData
		{
			public bool issource;
			public float Value;
			public float SValue;
			public LQData()
			{

			}
		}

		public void Step(float dt)
		{
			
		}
		
		public float GetLing(int key)
		{
			var data = m_cLQ.GetGridData(key, null);
			if (data == null)
			{
				return 0;
			}
			return data.Value;
		}
		
		/// <summary>
		/// Only the source flag is cleared, so these cells keep their value and begin to decay. An
		/// unknown id throws KeyNotFoundException.
		/// </summary>
		public void RemoveLingSource(int id)
		{
			var list = m_mapSource[id];
			for (int i = 0; i < list.Count; i++)
			{
				var key = list[i];
				var data = m_cLQ.GetGridData(key, null);
				if (data != null)
				{
					data.issource = false;
				}
			}
		}

		/// <summary>
		/// At 1, dividing coordinates by scale leaves keys unchanged.
		/// </summary>
		private int scale = 1;
		public void AddLing(int key, float v)
		{ 
			var data = m_cLQ.GetGridData(key, null);
		
			if (data == null)
			{
				data = new LQData();
				m_cLQ.SetGridData(key,data);
			}
			
			// Source cells ignore added ling.
			if (!data.issource)
			{
				data.Value += v;
			}
		
		}
		
		public int AddLingSource(List<int> keys, float value)
		{
			// Pre-increment makes the first id 1.
			m_mapSource[++mid] = keys;
			for (int i = 0; i <keys.Count; i++)
			{
				var key = keys[i];
				int _x = 0;
				int _y = 0;
				GridMgr.Inst.Key2P(key,out _x,out _y);
				_x /= scale;
				_y /= scale;
				key = GridMgr.Inst.P2Key(_x, _y);


				var data = m_cLQ.GetGridData(key, null);
			
				if (data == null)
				{
					data = new LQData();
					m_cLQ.SetGridData(key,data);
				}

				data.Value = value;
				data.SValue = value;
				data.issource = true;
			}

			return mid;
		}

		public void UpdateLQ(float dt, int Count = 100,bool justdraw =false)
		{
			if (GameMain.Instance.TeachMode)
			{
				if (fristShow)
				{
					return;
				}
			}
			m_fUpdateTime += dt;
			
			for (int i = 0; i <Count ; i++)
			{

				curPoint += 1;
				// With GridCount 250 and Count 100, successive calls process cells 0–99, then
				// 100–199, then 200–249 before wrapping, and m_fLastUpdateTime records how long
				// that pass took.
				if (curPoint >= GridMgr.Inst.GridCount)
				{
					m_fLastUpdateTime = m_fUpdateTime;
					m_fUpdateTime = 0;
					curPoint = -1;
					break;
				}
				UpdateLingUnit(curPoint, false, 1, justdraw);
			}


			if (curPoint == -1)
			{
				m_lisNpcGetLing.Clear();
				fristShow = true;
				MapRender.Instance.GetLingTex().Apply();
			}
			
		}
		

		
		
		public void UpdateAll(bool justmake,float scale=1)
		{
			var keys = m_cLQ.GetExistDataKeys();
			// Iterates a copy because UpdateLingUnit can add neighbour cells with SetGridData
			// during the loop.
			int[] _index=new int[keys.Count];
			keys.CopyTo(_index);
			foreach (var key in _index)
			{
				UpdateLingUnit(key, justmake,1);
			}	
		}
		
		
		private void UpdateLingUnit(int dkey,bool justmake = false,float scale =1,bool justdraw = false)
		{
			var data1 = m_cLQ.GetGridData(dkey, null);
			if (data1 == null)
			{
				return;
			}

			if (!justdraw)
			{
				// Decay loses max(0.1, 1%): Value 50 drops by 0.5, and Value 5 drops by 0.1.
				// Sources decay only while above their SValue.
				if (!data1.issource || (data1.SValue < data1.Value))
				{
					data1.Value -= UnityEngine.Mathf.Max(0.1f, data1.Value * 0.01f);

					if (data1.Value < 0)
					{
						data1.Value = 0;
					}
				}


				float value = data1.Value - map.Effect.GetEffect(dkey, g_emMapEffectKind.LingAddion);


				// Cells whose effective value is under 1 neither spread nor get redrawn.
				if (value < 1)
				{
					return;
				}
				
				var keys = GridMgr.Inst.GetNeighbor(dkey);
				int Count = keys.Count;
				for (int i = 0; i < Count; i++)
				{
					var key = keys[i];
					var data = m_cLQ.GetGridData(key, null);
				
					if (data == null)
					{
						data = new LQData();
						m_cLQ.SetGridData(key,data);
					}
				
					float ling = data.Value - map.Effect.GetEffect(key, g_emMapEffectKind.LingAddion);
				
					if (ling < value)
					{
						float add = 0;
						float chao = value - ling;
							// Transfer grows with the difference: chao 20 gives 15.38, chao 3
							// gives 1.875, chao 2 gives 2^0/5 = 0.2, chao 1 gives 0.2, and
							// anything under 0.4 gives nothing.
							if (chao >= 15.6f)
							{
								add = chao/1.3f;
							}else if (chao >= 2.4f)
							{
								add = chao/1.6f;
							}else if (chao >= 1.8f)
							{
								add = Mathf.Pow(2,(chao*5-10)) / 5f;
							}else if (chao >= 0.4f )
							{
								add = 0.2f;
							}else
							{
								add = 0;
							}
							
							add *= scale;
							
							float sub = 0;
							float getLing = 0;
							// justmake skips absorption and attenuation, so only the spread itself
							// is applied.
							if (!justmake)
							{
								float _value = data.Value;
								var list = map.Things.GetThingsAtGrid(key);
								if (list != null)
								{
									foreach (var t in list)
									{
										if (t == null || t.def == null || !t.AtG|| t.Attenuation<=0|| t.Absorption <=0 || t.Accommodate <=0||!t.IsValid||!t.CheckWorkingAfterPutdown())
										{
											continue;
										}
										sub += t.Attenuation;
										if (_value>0)
										{
											// Absorption cannot exceed the neighbour's remaining
											// _value.
											float getting =Mathf.Min(_value, Mathf.Max(_value  - t.LingV / t.Accommodate, t.TempRate) * t.Absorption * 0.004f);
										
											_value -= getting;
											getLing += getting;
											t.AddLing(getting);
										}
										t.AddLing(add * t.Attenuation * t.Absorption * 0.01f);
									}
								}
								var npcs = map.Things.GetNpcByKey(key);
								if (npcs != null)
								{
									foreach (var npc in npcs)
									{
										if (!npc.IsPlayerThing || _value <= 0 || npc.Rank != g_emNpcRank.Disciple || npc.IsDeath || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOLING) || m_lisNpcGetLing.Contains(npc.ID))
										{
											continue;
										}
										m_lisNpcGetLing.Add(npc.ID);
										// Mathf.Lerp clamps t, so the factor is between 1 and 3.
										// With element power 0, t is 0.5 and the factor is 2, so
										// _value 40 yields 2 before the speed and ×4 multipliers.
										float get = Mathf.Max(_value * Mathf.Lerp(1, 3, npc.map.GetElementPower(npc.Key, npc.PropertyMgr.Practice.Gong.ElementKind) / 4 + 0.5f) / 40,0);
										get *= npc.GetProperty("LingAbsorbSpeed");

										get *= 4;
										
										_value -= get;
										getLing +=get;
										npc.DynamicAddLing(get/16f + (npc.MaxLing*0.0002f));
									}
								}

								var terrain = map.Terrain.GetTerrain(key);

								if (terrain.Attenuation > 0)
								{
									sub += terrain.Attenuation;
								}
							}


							// The total attenuation from things and terrain scales the gain down,
							// to nothing at 1 or more; absorbed ling is then taken off and the
							// result floored at 0.
							data.Value = Mathf.Max(0,data.Value + add * Mathf.Max(1 - sub, 0) - getLing);
						
					}
				}
			}
			
			if (!justmake)
			{
				if (!fristShow || map.IsInLight(dkey))
				{
					var ling = map.GetLing(dkey);
					var _c =Color.clear;
					GridMgr.Inst.Key2P(dkey,out var _x,out var _y);
					// Ling is clamped to 200, so alpha peaks at 0.4.
					_c.a = Mathf.Min(200, ling) / 500f;
					MapRender.Instance.GetLingTex().SetPixel(_x,_y,_c);
				}
				

			}
			

		}
		
		public void UpdateRender(bool clear=false)
		{
			if (clear)
			{
				MapRender.Instance.GetTilemap(g_emTileMapType.Ling).IsVisible = false;
				return;
			}
			MapRender.Instance.UpdateLingTex();
			MapRender.Instance.GetTilemap(g_emTileMapType.Ling).IsVisible = true;
		}
		
		public override SL_LingData GetSaveData()
		{
			SL_LingData save = new SL_LingData();
			save.Size = map.Size;
			var keys = m_cLQ.GetExistDataKeys();
			foreach (var key in keys)
			{
				var data = m_cLQ.GetGridData(key, null);
				if (data !=null)
				{
					if (data.issource)
					{
						save.Source.Add(key);
					}
					// Value and SValue are truncated to int here.
					save.Value.Add(new int[] {key,(int)data.Value,(int)data.SValue});
				}

			}
			return save;
		}

		public override void LoadSaveData(SL_LingData data)
		{
			Init(data.Size,data.Size);
			foreach (var value in data.Value)
			{
				int v = value[1];
				int key =value[0];

				// Cells with value 0 or less are dropped, and values are capped at 1500.
				if (v>0)
				{
					LQData lqData =  new LQData();
					if (v > 1500)
					{
						v = 1500;
					}
					lqData.Value = v;
					if (data.Source.Contains(key))
					{
						lqData.issource = true;
					}

					if (lqData.issource)
					{
						if (value.Length > 2)
						{
							lqData.SValue = value[2];
						}
						else
						{
							// Entries without a third element get SValue = min(v, 200); non-source
							// cells keep SValue 0.
							lqData.SValue = Mathf.Min(v,200);
						}
					}
					m_cLQ.SetGridData(key,lqData);
				}

				
				
			}
		}

		public void AfterLoad()
		{
			
			// The huge count covers the whole grid in one call, which completes a pass, applies
			// the texture and sets fristShow.
			UpdateLQ(0,9999999,true);
		}
	}
}
