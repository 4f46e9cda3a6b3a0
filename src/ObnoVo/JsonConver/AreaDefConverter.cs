/*
 * Stores an AreaTypeDef in JSON as just its Name string. Reading passes that string to
 * AreaMgr.Instance.GetDef, so the JSON holds a reference to a shared definition rather than a copy
 * of it.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo.JsonConver
{
	public class AreaDefConverter : JsonConverter
	{
		public override bool CanRead {
			get {
				return true;
			}
		}

		public override bool CanWrite {
			get {
				return true;
			}
		}

		public override bool CanConvert (Type objectType)
		{
			return objectType == typeof(AreaTypeDef);
		}
		
		public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			string nm = (string)reader.Value;
			// AreaMgr.Instance must be set up before any JSON containing area definitions is read.
			return AreaMgr.Instance.GetDef (nm);
		}

		public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
		{
			var c = (AreaTypeDef)value;
			writer.WriteValue (c.Name);
		}
	}
}
