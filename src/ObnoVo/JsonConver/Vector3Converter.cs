/*
 * Stores a Unity Vector3 as a three-element JSON array [x, y, z] and reads it back by position,
 * the same scheme Vector2Converter uses for two components.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo.JsonConver
{
    public class Vector3Converter:JsonConverter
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
            return objectType == typeof(Vector3); 
        }

        public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        { 
            // ReadJson begins on StartArray; the three ReadAsDouble calls take x, y and z in
            // order, with a JSON null giving 0, and the closing Read leaves the reader on
            // EndArray.
            double? x = reader.ReadAsDouble ();
            double? y = reader.ReadAsDouble ();
            double? z = reader.ReadAsDouble ();
            reader.Read ();
            return new Vector3 ((float)(x.HasValue ? x.Value : 0), (float)(y.HasValue ? y.Value : 0), (float)(z.HasValue ? z.Value : 0));
        }

        public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
        {
            Vector3 v = (Vector3)value;

            writer.WriteStartArray ();
            // The order x, y, z here has to match the read order above.
            writer.WriteValue (v.x);
            writer.WriteValue (v.y);
            writer.WriteValue (v.z); 
            writer.WriteEndArray ();
        }
        #endregion
    }
}
