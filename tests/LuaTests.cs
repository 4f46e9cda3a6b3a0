using System.Collections.Generic;
using ObnoVo;
using Xunit;

public class LuaTests
{
    // A condition as the stories and favours run it: the npc's helper is "me", another helper a global of the
    // call; Lua calls both and the answer comes back to C#, then the globals are cleared.
    [Fact]
    public void ALuaConditionCallsTheNpcHelpersAndAnswers()
    {
        LuaMgr lua = Rules.Lua();
        Npc me = new Npc();
        Npc him = new Npc();
        // Flag 100003 is read in Lua as GetFlag(3): 7 + 5 = 12 and 7 > 5. SetFlag(4, 14) writes
        // 100004.
        me.SetSpecialFlag(100003, 7);
        him.SetSpecialFlag(100003, 5);
        Dictionary<string, object> gs = new Dictionary<string, object> { { "him", him.LuaHelper } };
        // Lua's number may come back as any numeric type, so it is converted before comparing.
        Assert.Equal(12.0, System.Convert.ToDouble(lua.NpcDoLuaWithResult(me, "me:GetFlag(3) + him:GetFlag(3)", gs)));
        Assert.Equal(true, lua.NpcDoLuaWithResult(me, "me:GetFlag(3) > him:GetFlag(3)", gs));
        lua.NpcDoLua(me, "me:SetFlag(4, me:GetFlag(3) * 2)");
        Assert.Equal(14, me.CheckSpecialFlag(100004));
        // Both globals read nil after the calls, so nothing carries into the next condition.
        Assert.Null(lua.Env.DoString("return me or him")[0]);
    }
}
