/*
 * Stores screen-based scaling in CurrentState: the height-to-width ratio scaled to a width of 16,
 * and a font scale applied to Text tagged TextCom.
 */
using UnityEngine;

public class NonDestoryManager : SingletonMonoBehaviour<NonDestoryManager>
{
    public Font fontCH;
    public void AdjustmentSize()
    {
        CurrentState.screenRatio = ((float)Screen.height / Screen.width) * 16f;
    }

    public void FitFontSizeToScreenSize()
    {
        CurrentState.didAdjustFontSize = true;

        // A screen height of 1000 gives scale 2, so size 14 becomes 28; sizes are truncated and
        // each call multiplies again.
        CurrentState.fontScale = Screen.height / 500f;

        GameObject[] objs = GameObject.FindGameObjectsWithTag("TextCom");

        foreach (var obj in objs)
        {
            obj.GetComponent<UnityEngine.UI.Text>().fontSize = (int)(obj.GetComponent<UnityEngine.UI.Text>().fontSize * CurrentState.fontScale);
        }
    }
}
