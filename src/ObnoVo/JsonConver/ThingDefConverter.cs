/*
 * Writes a ThingDef as a reference made of its name under "N" and its numeric type under "T", and
 * reads it back by asking ThingMgr.Instance.GetDef for the def with that type and name. Loading
 * therefore returns the def that ThingMgr holds instead of building a new object.
 */
using System;
using Newtonsoft.Json;

namespace ObnoVo.JsonConver
{
    public class ThingDefConverter:JsonConverter
    {
        #region implemented abstract members of JsonConverter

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
            return objectType == typeof(ThingDef);
        }

        public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // Reading is positional: the keys are assumed to come as "N" then "T", exactly as
            // WriteJson writes them, and the final Read leaves the reader on EndObject.
            reader.Read ();
            string defName = reader.ReadAsString ();
            reader.Read ();
            // .Value throws when "T" holds a JSON null.
            int dataType = reader.ReadAsInt32 ().Value;
            reader.Read ();

            return ThingMgr.Instance.GetDef ((g_emThingType)dataType, defName);
        }

        public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
        {
            ThingDef def = (ThingDef)value;
            writer.WriteStartObject ();

            writer.WritePropertyName ("N");
            writer.WriteValue (def.Name);

            writer.WritePropertyName ("T");
            writer.WriteValue ((int)def.Type);
            writer.WriteEndObject ();
        }
        #endregion

    }
}
