/*
 * Turns objects derived from SLClassDataAddion<T> into JSON objects and back by reflection.
 * WriteJson stores the concrete type name under "_tn", then selected non-default fields and
 * properties under keys suffixed "|F" or "|P", then the short name of the GetSaveData result under
 * "_dn" and that result itself under "_hd". ReadJson walks the keys in that order: it creates the
 * instance from "_tn", assigns the tagged members, resolves the data type from "_dn" inside the
 * ObnoVo.SaveLoad namespace, and finally passes the "_hd" value to LoadSaveData. Members are
 * therefore assigned before LoadSaveData runs.
 */
using System;
using Newtonsoft.Json;
using ObnoVo;
using ObnoVo.SaveLoad;
using System.Reflection;

namespace ObnoVo.JsonConver
{
    public class ClassHelperConverter:JsonConverter
    {
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override bool CanConvert (Type objectType)
        {
            // Accepts any type that GameUlt.IsAssignableToGenericType matches against the open
            // generic SLClassDataAddion<>, so one converter serves every T.
            return GameUlt.IsAssignableToGenericType (objectType, typeof(SLClassDataAddion<>));
        }

        public override object ReadJson (JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            string datatype = null;
            object data = null;
            object class_lid = null;
            // Covers non-public and static members, the widest set WriteJson can emit, so members
            // written under its OptIn branch can be looked up again.
            BindingFlags flag = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

            // Moves from StartObject onto the first property name; each branch below has to leave
            // the reader on the next property name or on the closing token.
            reader.Read ();
            while (reader.TokenType == JsonToken.PropertyName)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    // "_tn" has to be the first key, since class_lid stays null until it is read
                    // and members would otherwise be set on no instance; WriteJson always writes
                    // it first.
                    if ((string)reader.Value == "_tn")
                    {
                        // ignoreCase and throwOnError are both true, so a name that cannot be
                        // resolved throws instead of yielding null.
                        Type t = Type.GetType (reader.ReadAsString (), true, true);
                        if (!objectType.IsAssignableFrom (t) || !GameUlt.IsAssignableToGenericType (t, typeof(SLClassDataAddion<>)))
                        {
                            throw new JsonSerializationException ("Type " + t.FullName + " is not compatible with " + objectType.FullName);
                        }
                        objectType = t;
                        // The concrete type needs a public parameterless constructor.
                        class_lid = Activator.CreateInstance(objectType);
                        reader.Read ();
                    } else if ((string)reader.Value == "_dn")
                    {
                        // WriteJson stores only the short Name, so the namespace is prepended
                        // here; for example "SL_Building" becomes "ObnoVo.SaveLoad.SL_Building". A
                        // data type outside that namespace cannot be resolved this way.
                        datatype = "ObnoVo.SaveLoad." + reader.ReadAsString ();
                        reader.Read ();
                    } else if ((string)reader.Value == "_hd")
                    {
                        // "_dn" must come before "_hd", which is the order WriteJson writes them.
                        if (string.IsNullOrEmpty (datatype))
                        {
                            throw new JsonSerializationException ("No HelperDataName");
                        }
                        Type t1 = Type.GetType (datatype, true, true);
                        // Steps onto the first token of the value so Deserialize can read it
                        // whole.
                        reader.Read ();
                        data = serializer.Deserialize (reader, t1);
                        reader.Read ();
                    } else
                    {
                        // Other keys are expected as "name|F" or "name|P", as WriteJson writes
                        // them; for "Hp|F", fd[0] is "Hp" and fd[1] is "F".
                        string[] fd = ((string)reader.Value).Split ('|');
                        reader.Read ();
                        if (fd [1] == "F")
                        {
                            FieldInfo fi = objectType.GetField (fd [0], flag);
                            if (fi != null)
                            {
                                fi.SetValue (class_lid, serializer.Deserialize (reader, fi.FieldType));
                            } else
                            {
                                // A field not present on the current type is only logged.
                                KLog.Warn ("CantFind:" + fd [0]);
                            }
                        } else if (fd [1] == "P")
                        {
                            PropertyInfo pi = objectType.GetProperty (fd [0], flag);
                            if (pi != null) pi = pi.DeclaringType.GetProperty (fd [0], flag); // a private setter is reached from the declaring class
                            if (pi != null)
                            {
                                pi.SetValue (class_lid, serializer.Deserialize (reader, pi.PropertyType), null);
                            } else
                            {
                                KLog.Warn ("CantFind:" + fd [0]);
                            }
                        }
                        // Deserialize leaves the reader on the value's last token; this Read moves
                        // to the next key or to EndObject.
                        reader.Read ();
                    }
                }
            }
            reader.Skip();
            // Runs after every member is assigned, so LoadSaveData sees the restored members; data
            // is still null when no "_hd" key was present.
            MethodInfo mi = objectType.GetMethod ("LoadSaveData");
            mi.Invoke (class_lid, new object[] {
                data
            });

            return class_lid;
        }

        public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
        {
            // GetSaveData runs before anything is written, so a null result throws while the
            // writer is still untouched.
            Type objectType = value.GetType ();
            MethodInfo mi = objectType.GetMethod ("GetSaveData");
            object data = mi.Invoke (value, null);
            if (data == null)
            {
                throw new JsonSerializationException ("GetSaveData Null " + objectType);
            }

            writer.WriteStartObject ();
            writer.WritePropertyName ("_tn");
            writer.WriteValue (value.GetType ().FullName);

            bool RequiredMember = false;
            // Only a [JsonObject] declared directly on the concrete type counts (inherit is
            // false); with MemberSerialization.OptIn, non-public members become candidates, but
            // only those carrying [JsonProperty] are written.
            object[] attr = objectType.GetCustomAttributes (typeof(JsonObjectAttribute), false);
            if (attr.Length > 0)
            {
                JsonObjectAttribute targetAttr = attr [0] as JsonObjectAttribute;
                RequiredMember = targetAttr.MemberSerialization == MemberSerialization.OptIn;
            }

            // Static members are included and written alongside instance ones.
            BindingFlags flag = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            if (RequiredMember)
            {
                flag = flag | BindingFlags.NonPublic;
            }

            FieldInfo[] fs = objectType.GetFields (flag);

            //属性
            PropertyInfo[] fiInfo = objectType.GetProperties (flag);

            foreach (var tem in fs)
            {
                if (RequiredMember)
                {
                    object[] memberattr = tem.GetCustomAttributes (typeof(JsonPropertyAttribute), false);
                    if (memberattr.Length==0) continue;
                }

                object value_l = tem.GetValue (value);
                if (value_l != null)
                {
                    Type objectValueType = value_l.GetType ();
                    // Value-type fields equal to their type's default are skipped; an int holding
                    // 0 or a bool holding false writes nothing, and on load such a member keeps
                    // whatever value the new instance gets from its constructor.
                    if (objectValueType.IsValueType)
                    {
                        object defValue = Activator.CreateInstance (objectValueType);
                        if (defValue.Equals (value_l)) continue;
                    }
                    writer.WritePropertyName (tem.Name + "|F");
                    // Serialized using the value's runtime type rather than the field's declared
                    // type.
                    serializer.Serialize (writer, value_l, value_l.GetType ());
                }



            }

            foreach (var tem in fiInfo)
            {

                if (RequiredMember)
                {
                    object[] memberattr = tem.GetCustomAttributes (typeof(JsonPropertyAttribute), false);
                    if (memberattr.Length==0) continue;
                }

                object value_l = tem.GetValue (value, null);
                if (value_l != null)
                {
                    if (tem.PropertyType.IsValueType)
                    {
                        object defValue = Activator.CreateInstance (tem.PropertyType);
                        // Properties compare by ToString against the default of the declared
                        // property type, so an int property holding 0 gives "0" on both sides and
                        // is skipped.
                        if (defValue.ToString() == value_l.ToString()) continue;
                    }

                    writer.WritePropertyName (tem.Name + "|P");
                    serializer.Serialize (writer, value_l, value_l.GetType ());
                }
            }


            writer.WritePropertyName ("_dn");
            // Only the short type name is written; ReadJson restores the namespace.
            writer.WriteValue (data.GetType ().Name); 

            writer.WritePropertyName ("_hd");
            serializer.Serialize (writer, data, data.GetType ());

            writer.WriteEndObject ();
        }
    }
}
