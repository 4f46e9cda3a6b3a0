using System;
using System.Linq;
using System.Reflection;
using FairyGUI;
using Xunit;

public class UiTests
{
    // Every generated view is created as the windows create it (UI_X.CreateInstance through the package InGame)
    // and finds all its controllers, children and transitions, each of its declared type.
    [Fact]
    public void EveryViewIsCreatedWithAllItsParts()
    {
        // The package is added and bound before any view is created; CreateInstance depends on
        // both.
        UIPackage.AddPackage("InGame");
        ObnoVo.UI.InGame.InGameBinder.BindAll();
        Type[] views = typeof(ObnoVo.UI.InGame.InGameBinder).Assembly.GetTypes()
            .Where(t => t.Name.StartsWith("UI_") && t.GetField("URL") != null && t.GetMethod("CreateInstance", BindingFlags.Public | BindingFlags.Static) != null).ToArray();
        // This keeps the filter from passing by matching almost nothing.
        Assert.True(views.Length > 180);
        foreach (Type view in views)
        {
            object obj = view.GetMethod("CreateInstance", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
            Assert.IsType(view, obj);
            // DeclaredOnly limits the check to each view's own m_ parts, so fields of the base
            // type are not included.
            foreach (FieldInfo f in view.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(f => f.Name.StartsWith("m_")))
            {
                object part = f.GetValue(obj);
                Assert.True(part != null, view.Name + "." + f.Name + " is not set");
                Assert.IsAssignableFrom(f.FieldType, part);
            }
        }
    }
}
