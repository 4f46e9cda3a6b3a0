// Stand-in for XLua's GenFlag: how code is generated for a LuaCallCSharp class (none here: reflection).
namespace XLua
{
    public enum GenFlag
    {
        No = 0,
    }
}
