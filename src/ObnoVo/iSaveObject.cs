/*
 * Writes an object to XML and reads one back, which callers must cast.
 */
using System.Xml;

namespace ObnoVo
{
    public interface iSaveObject
    {
        void Save(object obj, XmlTextWriter xml);
        object Load(XmlTextReader xml);

    }
}
