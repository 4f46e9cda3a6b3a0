using System.Collections.Generic;
using System.IO;
using System.Xml;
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
        Rules.Watch();
        SaveMgr saves = new SaveMgr();
        saves.Init();
        GameEventMgr.EventSaveData data = new GameEventMgr.EventSaveData { ID = 12, EID = 3, Time = 4567.5f };
        string name = "RuleTest" + (txt ? "Txt" : "Zip");
        saves.Save(JsonConvert.SerializeObject(data, GameWatch.JsonSetting), name, 0, mode, txt);
        string file = GFileUtil.LocateFile(string.Format("/saves/{0}.save", name));
        SaveMgr.SaveHead head = GameUlt.GetFileHead(file);
        Assert.Equal(float.Parse(Application.version), head.V);
        Assert.Equal(mode, head.M);
        Assert.Equal(txt, head.T);
        GameEventMgr.EventSaveData back = saves.Load<GameEventMgr.EventSaveData>(name);
        Assert.Equal(JsonConvert.SerializeObject(data), JsonConvert.SerializeObject(back));
        File.Delete(file);
    }

    // A list of ints and one of vectors written by their list save objects, each element in an li, are read back
    // by the same save objects as the lists written.
    [Fact]
    public void AListSaveObjectReadsBackTheListItSaved()
    {
        StringWriter text = new StringWriter();
        XmlTextWriter w = new XmlTextWriter(text);
        w.WriteStartElement("r");
        w.WriteStartElement("ints");
        new ListSaveObj<int>().Save(new List<int> { 3, 1, 2 }, w);
        w.WriteEndElement();
        w.WriteStartElement("v3s");
        new ListSaveObj<Vector3>().Save(new List<Vector3> { new Vector3(1, 2, 3), new Vector3(4.5f, 5, 6) }, w);
        w.WriteEndElement();
        w.WriteEndElement();
        XmlTextReader r = new XmlTextReader(new StringReader(text.ToString()));
        r.ReadStartElement("r");
        r.ReadStartElement("ints");
        Assert.Equal(new List<int> { 3, 1, 2 }, new ListSaveObj<int>().Load(r));
        r.ReadEndElement();
        r.ReadStartElement("v3s");
        Assert.Equal(new List<Vector3> { new Vector3(1, 2, 3), new Vector3(4.5f, 5, 6) }, new ListSaveObj<Vector3>().Load(r));
    }
}
