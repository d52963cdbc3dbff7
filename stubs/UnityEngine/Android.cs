// Stand-in for the Unity engine's Java bridge and for the game's own Android activity (not the engine nor the activity; plain: billing, ads and sign-in are not rebuilt).
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaObject : System.IDisposable
    {
        internal AndroidJavaObject() { }

        // Holds no Java reference here, so there is nothing to release.
        public void Dispose() { }

        public virtual FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }
        public virtual void Call(string methodName, params object[] args) { }
        public virtual ReturnType Call<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string m_ClassName;

        public AndroidJavaClass(string className) { m_ClassName = className; }

        // UnityPlayer.currentActivity is the activity stand-in.
        public override FieldType GetStatic<FieldType>(string fieldName) {
            if (m_ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && AndroidActivity.s_Activity is FieldType)
                return (FieldType)(object)AndroidActivity.s_Activity;
            return default(FieldType);
        }
    }

    // The game's activity. Its answers go like UnitySendMessage: queued, then at the start of the
    // next frame sent to every live active object with a behaviour that has the method.
    public static class AndroidActivity
    {
        public enum Billing { Failed, Cancelled, Paid }

        // How the billing stand-in answers PayProps; only a test sets it to pay. Reset: Failed.
        public static Billing billing = Billing.Failed;

        internal static readonly AndroidJavaObject s_Activity = new Activity();

        static void Answer(string method, string arg) {
            Engine.androidAnswers.Add(new System.Collections.Generic.KeyValuePair<string, string>(method, arg));
        }

        sealed class Activity : AndroidJavaObject
        {
            public override void Call(string methodName, params object[] args) {
                switch (methodName) {
                    case "OnStartup":
                        Answer("SystemLanguage", CultureInfo.CurrentCulture.Name == "zh-CN" ? "2" : "0");
                        break;
                    case "PayProps":
                        string id = args != null && args.Length > 0 ? System.Convert.ToString(args[0], CultureInfo.InvariantCulture) : "";
                        if (billing == Billing.Paid) Answer("OnPayCommodity", id);
                        else if (billing == Billing.Cancelled) Answer("OnPayCommodityCancel", "Payment cancelled");
                        else Answer("OnPayCommodityFailed", "Payment failed");
                        break;
                    case "TryRestore":
                        Answer("OnRestore", "1");   // the player confirmed
                        break;
                    case "OnApplicationQuit":
                        EnginePlayer.quitRequested = true;
                        break;
                    // OnReportLeaderboard, OnShowBillboard, OnHideBillboard, OnHideAllBillboard, LOGD: nothing.
                }
            }

            // OnShowGameCenter / OnReportAchievement: not signed in, false; others: default.
            public override ReturnType Call<ReturnType>(string methodName, params object[] args) {
                Call(methodName, args);
                return default(ReturnType);
            }
        }
    }
}
