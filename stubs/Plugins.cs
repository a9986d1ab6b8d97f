// Stand-ins for the native plug-ins and the camera image effect: the share, Twitter and toast
// plug-ins print what they would show (no account on this machine), the image effect keeps its values.
using System;
using UnityEngine;

namespace SWorker
{
    public enum SocialWorkerResult { Success, NotAvailable, Error }

    public static class SocialWorker
    {
        // この機械にはアカウントがないので NotAvailable を返す
        public static void PostTwitter(string message, string url, string imagePath, Action<SocialWorkerResult> onResult)
        {
            Host.Out.WriteLine("twitter: " + message + " " + url + " " + imagePath);
            onResult(SocialWorkerResult.NotAvailable);
        }
    }
}

public static class SocialConnector
{
    public static void Share(string text, string url, string textureUrl)
    {
        Host.Out.WriteLine("share: " + text + " " + url + " " + textureUrl);
    }
}

namespace Anz.Utils
{
    public static class NativeMessenger
    {
        public static void ShowToast(string text) { Host.Out.WriteLine("toast: " + text); }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    // カメラの画像効果: 値を保持するだけ
    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity;
        public float blur;
    }
}
