using ObnoVo.UI.InGame;
using UnityEngine;
using Xunit;

public class MainMenuTests
{
    // The main menu asks for the activation key at the program's first opening; the key server can't be reached,
    // so any key, an empty one included, is refused, forgotten, and the game quits once the player has read why.
    [Fact]
    public void AnActivationKeyIsRefused()
    {
        // Both a well-formed key and an empty one must be refused.
        foreach (string key in new[] { "AAAA-BBBB-CCCC-DDDD", "" })
        {
            // The static flag is set again on each pass, since the first pass uses it up.
            typeof(Wnd_MainMenu).GetField("FristOpen", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true); // a new start of the program
            // With no stored key, the menu asks for one.
            PlayerPrefs.DeleteKey("GameKey");
            Game.Start("MainMenu");
            Wnd_Message prompt = Game.RunUntil(() => Game.FindWindow<Wnd_Message>(w => ((UI_WindowMessage)w.contentPane).m_frame.text == "请输入激活码"), 60);
            Assert.NotNull(prompt);
            UI_WindowMessage view = (UI_WindowMessage)prompt.contentPane;
            view.m_input.text = key;
            view.m_n27.FireClick(false);
            Wnd_Message refused = Game.RunUntil(() => Game.FindWindow<Wnd_Message>(w => ((UI_WindowMessage)w.contentPane).m_text.text.Contains("激活码错误")), 60);
            Assert.NotNull(refused);
            // A refused key is not stored: GetString gives "" for a missing key.
            Assert.Equal("", PlayerPrefs.GetString("GameKey"));
            ((UI_WindowMessage)refused.contentPane).m_n27.FireClick(false);
            // One frame for the quit to take effect.
            Engine.Frame();
            Assert.True(Engine.HasQuit);
        }
    }
}
