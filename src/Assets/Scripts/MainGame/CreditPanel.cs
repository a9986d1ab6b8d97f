/*
 * Shows the credits either standing still with a close button, or, in a coroutine the caller
 * starts, scrolling in local y from -Screen.height to Screen.height over FlowTime seconds of game
 * time and then calling onEnd.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// クレジット表示パネル
/// </summary>
public class CreditPanel : MonoBehaviour {

    //流れるクレジット文字
    public RectTransform Credits;

    //閉じるボタン
    public GameObject CloseButton;

    //クレジットが流れきるまでの秒数
    public float FlowTime = 20f;

    /// <summary>
    /// クレジットを止めて表示する(閉じるボタンあり)
    /// </summary>
    public void NormalViewing() {
        Credits.localPosition = Vector3.zero;
        CloseButton.SetActive(true);
    }

    /// <summary>
    /// クレジットを画面の下から上へ流し、流れきったらonEndを実行する
    /// </summary>
    public IEnumerator FlowCreditPanelCoroutine(Action onEnd) {
        CloseButton.SetActive(false);

        float startY = -Screen.height;
        float endY = Screen.height;
        float startTime = Time.time;
        float rate = 0f;

        while (rate < 1f) {
            // Example: FlowTime 20, 5 s in, height 1080: rate is 0.25, so y = -1080 + 2160 × 0.25
            // = -540.
            rate = Mathf.Clamp01((Time.time - startTime) / FlowTime);
            Credits.localPosition = new Vector3(0f, startY + (endY - startY) * rate, 0f);
            if (rate < 1f) {
                yield return null;
            }
        }

        onEnd();
    }
}
