/*
 * Top-level window that counts clicks in its "Click" child and clones numbered buttons inside it.
 * It also sets text inside that child from the parent. names[0] selects the branch, and in the
 * Click branch names[1] is read as the clicked button's name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ui1wnd : UIWnd
{
    int nClickCount;
    public override void OnOpen(params object[] aObjs)
    {
        base.OnOpen(aObjs);

        foreach (var item in aObjs)
        {
            MonoBehaviour.print(item);
        }
        // The counter restarts each time the window opens.
        nClickCount = 0;

        // Text gets a click sender; its clicks are handled by the "Text" case below.
        GetGameObject("Text").AddMissingComponent<PointerClickEventSender>();

        Get<Text>("Text").text = "点我！";
    }

    public override void OnPointerClick(string[] names)
    {
        base.OnPointerClick(names);

        switch (names[0])
        {
            case "Click":
                nClickCount++;

                Get<Text>("Text").text = string.Format("点击次数:{0}", nClickCount);

                // Numbering works as in ui1partwnd: "1" yields clone 2 and "15" yields 6. names[1]
                // must be "1" followed by digits or nothing.
                if (names[1] != "110")
                {
                    string nCloneIndex = names[1].Remove(0, 1);
                    if (string.IsNullOrEmpty(nCloneIndex))
                        nCloneIndex = "2";
                    else
                        nCloneIndex = (int.Parse(nCloneIndex) + 1).ToString();

                    string strName = "1" + nCloneIndex;
                    if (GetGameObject("Click", strName) == null)
                    {
                        UIObject.Instantiate(GetGameObject("Click", "1"), nCloneIndex);
                    }

                    // The label is set whether the clone is new or already existed.
                    Get<Text>("Click", strName, "Text").text = nCloneIndex == "10" ? "停！" : string.Format("点我复制第{0}个", nCloneIndex);
                }
                break;
            case "Text":
                // Sets a label in this window and, by path, one inside the Click child.
                Get<Text>("Text").text = "上层界面可以控制子节点中的控件";
                Get<Text>("Click", "Text").text = "控制子节点中的控件";
                break;
        }
    }

    public override void OnMove(BaseEventSender cSender, AxisEventData eventData)
    {
        base.OnMove(cSender, eventData);

        MonoBehaviour.print(cSender);
        MonoBehaviour.print(eventData.moveDir);
    }
}
