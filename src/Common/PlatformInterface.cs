/*
 * Connects the game to its Android activity. Each static method looks up UnityPlayer's static
 * currentActivity through JNI and calls one named Java method on it. Arguments are passed in
 * order, and where the method is declared bool, the Java boolean is returned. No state is kept
 * between calls, so the methods can be called in any order. StoreCanvas uses PayCommodity and
 * ShowThirdPartyShop for its purchases.
 */
using UnityEngine;

namespace Common {
    public class PlatformInterface {
        /// <summary>
        /// The using declarations release both Java references when the method returns, and most
        /// methods below repeat this pattern.
        /// </summary>
        public static void Startup() {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("OnStartup");
        }

        public static void ShowThirdPartyShop() {
        }

        /// <summary>
        /// Returns whatever boolean the activity's OnShowGameCenter reports.
        /// </summary>
        public static bool ShowGameCenter() {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            return jo.Call<bool>("OnShowGameCenter");
        }

        /// <summary>
        /// Both ints reach Java in this order, type first and score second.
        /// </summary>
        public static void ReportLeaderboard(int nType, int nScore) {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("OnReportLeaderboard", nType, nScore);
        }

        /// <summary>
        /// The code string is sent unchanged, and the boolean reply comes straight from the
        /// activity.
        /// </summary>
        public static bool ReportAchievement(string codeString) {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            return jo.Call<bool>("OnReportAchievement", codeString);
        }

        public static void Restore() {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("TryRestore");
        }

        /// <summary>
        /// This only starts the purchase on the Java side and returns nothing. StoreCanvas passes
        /// indices 0 to 3 here and receives a result later in its OnPayCompleted.
        /// </summary>
        public static void PayCommodity(int nIdentity) {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("PayProps", nIdentity);
        }

        /// <summary>
        /// nType is handed to Java as it is, and HideBillboard takes the same value for the
        /// matching call.
        /// </summary>
        public static void ShowBillboard(int nType) {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("OnShowBillboard", nType);
        }

        public static void HideBillboard(int nType) {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("OnHideBillboard", nType);
        }

        public static void HideAllBillboard() {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("OnHideAllBillboard");
        }

        /// <summary>
        /// Only notifies the activity; it does not itself call Application.Quit.
        /// </summary>
        public static void ApplicationQuit() {
            using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("OnApplicationQuit");
        }
    }
}
