/*
 * Converts values to and from XML, picking a custom serializer from a registry keyed by exact
 * runtime type for Unity vectors and int or Vector3 lists, and otherwise using the XmlTextWriter
 * or XmlTextReader's own value conversion. List serializers call back into WriteValue and
 * ReadValue for each item, so a List<Vector3> nests vector elements inside each item. Values are
 * read back by position, in the order Save wrote them.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

namespace ObnoVo
{
    public static class SaveObject
    {
        /// <summary>
        /// The registry is keyed by exact runtime type, so a subclass or an unregistered generic
        /// such as List&lt;float&gt; falls back to plain value conversion.
        /// </summary>
        static Dictionary<System.Type, iSaveObject> lisSaveObjs;
        static SaveObject()
        {
            Dictionary<System.Type, iSaveObject> objs = new Dictionary<System.Type, iSaveObject>();
            objs.Add(typeof(Vector3), new V3SaveObj());
            objs.Add(typeof(Vector2), new V2SaveObj());
            objs.Add(typeof(List<int>), new ListSaveObj<int>());
            objs.Add(typeof(List<Vector3>), new ListSaveObj<Vector3>());
            lisSaveObjs = objs;
        }
        /// <summary>
        /// obj must not be null, because GetType is called on it. Returns true only when the
        /// fallback wrote the value, and false when a registered serializer did.
        /// </summary>
        public static bool WriteValue(object obj, XmlTextWriter xml)
        {
            var t = obj.GetType();
            iSaveObject so;
            if(lisSaveObjs.TryGetValue(t,out so))
            {
                so.Save(obj, xml);
            }
            else
            {
                xml.WriteValue(obj);
                return true;
            }
            return false;
        }
        public static object ReadValue(System.Type t, XmlTextReader xml)
        {
            iSaveObject so;
            if (lisSaveObjs.TryGetValue(t, out so))
            {
                return so.Load(xml);
            }
            return xml.ReadContentAs(t, null);
        }
    }
    public class V3SaveObj : iSaveObject
    {
        public V3SaveObj() { }
        public void Save(object obj, XmlTextWriter xml)
        {
            var v3 = (Vector3)obj;
            // For example, (1,2,3) becomes <x>1</x><y>2</y><z>3</z>, and XmlConvert keeps the
            // numbers culture-independent.
            xml.WriteElementString("x", XmlConvert.ToString(v3.x));
            xml.WriteElementString("y", XmlConvert.ToString(v3.y));
            xml.WriteElementString("z", XmlConvert.ToString(v3.z));
        }
        public object Load(XmlTextReader xml)
        {
            Vector3 v;
            // Element names are not checked, so the values are taken by position only.
            v.x = xml.ReadElementContentAsFloat();
            v.y = xml.ReadElementContentAsFloat();
            v.z = xml.ReadElementContentAsFloat();
            return v;
        }
    }
    public class V2SaveObj : iSaveObject
    {
        public V2SaveObj() { }
        public void Save(object obj, XmlTextWriter xml)
        {
            var v3 = (Vector2)obj;
            xml.WriteElementString("x", XmlConvert.ToString(v3.x));
            xml.WriteElementString("y", XmlConvert.ToString(v3.y));
        }
        public object Load(XmlTextReader xml)
        {
            Vector2 v;
            v.x = xml.ReadElementContentAsFloat();
            v.y = xml.ReadElementContentAsFloat();
            return v;
        }
    }
    public class ListSaveObj<T> : iSaveObject
    {
        public ListSaveObj() { }

        public void Save(object obj, XmlTextWriter xml)
        {
            var list = (List<T>)obj;
            foreach(var t in list)
            {
                // Each item gets its own li element, so an empty list writes nothing.
                xml.WriteStartElement("li");
                SaveObject.WriteValue(t, xml);
                xml.WriteEndElement();
            }
        }

        public object Load(XmlTextReader xml)
        {
            var list = new List<T>();
            // Stops at the first sibling that is not li, so an empty list loads as an empty List.
            while (xml.IsStartElement("li"))
            {
                xml.ReadStartElement("li");
                list.Add((T)SaveObject.ReadValue(typeof(T), xml));
                xml.ReadEndElement();
            }
            return list;
        }
    }
}
