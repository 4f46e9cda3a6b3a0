using System.IO;
using Newtonsoft.Json;
using ObnoVo;
using UnityEngine;
using Xunit;

public class SaveTests
{
    // A save as MainManager writes it, compressed and as text: the file's head gives the version and the game
    // mode (and whether it is text), Load gives back the data.
    [Theory]
    [InlineData(false, g_emGameMode.HardCore)]
    [InlineData(true, g_emGameMode.Build)]
    public void ASaveKeepsItsHeadAndData(bool txt, g_emGameMode mode)
    {
        // Watch comes first, so GameWatch.JsonSetting exists before Save uses it.
        Rules.Watch();
        SaveMgr saves = new SaveMgr();
        saves.Init();
        GameEventMgr.EventSaveData data = new GameEventMgr.EventSaveData { ID = 12, EID = 3, Time = 4567.5f };
        // Each case gets its own file name, so the text and compressed saves do not overwrite each
        // other.
        string name = "RuleTest" + (txt ? "Txt" : "Zip");
        saves.Save(JsonConvert.SerializeObject(data, GameWatch.JsonSetting), name, 0, mode, txt);
        string file = GFileUtil.LocateFile(string.Format("/saves/{0}.save", name));
        SaveMgr.SaveHead head = GameUlt.GetFileHead(file);
        // The head stores the version as Application.version parsed to a float.
        Assert.Equal(float.Parse(Application.version), head.V);
        Assert.Equal(mode, head.M);
        Assert.Equal(txt, head.T);
        GameEventMgr.EventSaveData back = saves.Load<GameEventMgr.EventSaveData>(name);
        // Both sides are serialized without the game's settings, so the data is compared field by
        // field.
        Assert.Equal(JsonConvert.SerializeObject(data), JsonConvert.SerializeObject(back));
        File.Delete(file);
    }
}
