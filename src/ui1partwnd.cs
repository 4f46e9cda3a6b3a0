/*
 * Child window that counts clicks in a status label. When a numbered button is clicked, it clones
 * the template button "1" to make the next one, so repeated clicks build a chain that ends at the
 * name 110.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui1partwnd : UIChildWnd
{
    int nClickCount;
    public override void OnPointerClick(string[] names, int nFirstChildNameIndex)
    {
        base.OnPointerClick(names, nFirstChildNameIndex);

        nClickCount++;

        MonoBehaviour.print(IsNameEqual(names, "110"));
        SetText(string.Format("点击次数:{0}", nClickCount));

        if (names[nFirstChildNameIndex] != "110")
        {
            // The part after the first character is the number to increment. "1" leaves an empty
            // string and yields 2 (name "12"), while "15" yields 6 ("16"). A non-numeric remainder
            // makes int.Parse throw.
            string nCloneIndex = names[nFirstChildNameIndex].Remove(0, 1);
            if (string.IsNullOrEmpty(nCloneIndex))
                nCloneIndex = "2";
            else
                nCloneIndex = (int.Parse(nCloneIndex) + 1).ToString();

            string strName = "1" + nCloneIndex;
            if (GetGameObject(strName) == null)
            {
                UIObject.Instantiate(GetGameObject("1"), nCloneIndex);
                // The clone that would be named 110 gets the stop label, and clicks on 110 skip
                // cloning.
                Get<Text>(strName, "Text").text = nCloneIndex == "10" ? "停！" : string.Format("点我复制第{0}个", nCloneIndex);
            }
            else
            {
                SetText(string.Format("已存在对应控件:{0}，不需要复制", strName));
            }
        }
    }

    void SetText(string sz)
    {
        Text t = Get<Text>("Text");
        if (t != null)
        {
            t.text = sz;
        }
    }
}
