// Stands in for the engine's scene files (not written): the set-up of each scene that the game
// loads by name, and the prefabs that Resources.Load serves.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public const string kLoading = "Loading";

        public static void Register()
        {
            EnginePlayer.scenes[kLoading] = Loading;
            EnginePlayer.scenes["MainSence"] = Menu;
            Build.Prefab("Prefabs/RezManager", () => Build.Child<Common.RezManager>("RezManager", null).gameObject);
            Build.Prefab("Prefabs/PlayerData", () => Build.Child<PlayerData>("PlayerData", null).gameObject);
            Build.Prefab("Prefabs/SoundManager", () => Build.Child<SoundManager>("SoundManager", null).gameObject);
            MenuPrefabs();
            EnginePlayer.scenes["PrepareSence"] = Prepare;
            PreparePrefabs();
            EnginePlayer.scenes["SnakeSence"] = Stage;
            StagePrefabs();
            EnginePlayer.scenes["TutorialSence"] = Tutorial;
        }

        /// <summary>The interface's root (640 units high) with its camera.</summary>
        static GameObject UIRoot()
        {
            GameObject ui = Build.Obj("UI Root", null);
            ui.layer = LayerMask.NameToLayer("UI");
            ui.transform.localScale = Vector3.one * (2f / 640f);
            ui.AddComponent<UIRoot>().activeHeight = 640;
            Build.Child<Camera>("Camera", ui).orthographicSize = 1f;
            return ui;
        }

        /// <summary>
        /// The store page: shown by its panel's fade, its four commodities (price label, currency
        /// and coin sprites), and the pay message that fades in while billing answers.
        /// </summary>
        static Common.StoreCanvas StorePage(GameObject ui)
        {
            Common.StoreCanvas store = Build.Child<Common.StoreCanvas>(Common.Globe.s_StorePage, ui);
            store.gameObject.AddComponent<UIPanel>().alpha = 0f;
            Build.Fade(store.gameObject, 0f, 1f, 0.3f);
            for (int i = 0; i < 4; ++i)
            {
                GameObject button = Build.Button("Button_Commodity" + i, store.gameObject, store.OnButtonClick).gameObject;
                Build.Label("Price", button);
                Build.Sprite("Currency", button, "135");
                Build.Sprite("Coins", button, "" + (137 + i));
            }
            UISprite pay = Build.Sprite("PayMessage", store.gameObject, "PayMessage");
            pay.alpha = 0f;
            UILabel payLabel = Build.Label("Label", pay.gameObject);
            TweenAlpha payFade = Build.Fade(pay.gameObject, 0f, 1f, 0.5f, store.OnPayMessageAlpha);
            // NGUI fades child widgets with their parent's alpha; the stand-in's widgets do not.
            EventDelegate.Add(payFade.onFinished, () => payLabel.alpha = pay.alpha);
            return store;
        }

        /// <summary>The pop-up of a new achievement: shown at once, then fading out.</summary>
        static Common.AchievementTips AchievementTips(GameObject ui)
        {
            Common.AchievementTips tips = Build.Child<Common.AchievementTips>("AchievementTips", ui);
            tips.gameObject.AddComponent<UIPanel>().alpha = 0f;
            tips.m_BackgroundTweenAlpha = Build.Fade(tips.gameObject, 1f, 0f, 3f);
            tips.m_IconSprite = Build.Sprite("AchievementIcon", tips.gameObject);
            tips.m_NameLabel = Build.Label("AchievementName", tips.gameObject);
            tips.m_TextLabel = Build.Label("AchievementText", tips.gameObject);
            UISprite flash = Build.Sprite("AchievementFlash", tips.gameObject, "flash");
            flash.alpha = 0f;
            tips.m_FlashTweenAlpha = Build.Fade(flash.gameObject, 1f, 0f, 0.5f);
            return tips;
        }

        /// <summary>The first scene: the object whose LoadingControl loads the game.</summary>
        static void Loading()
        {
            Build.Child<SenceSystem.LoadingControl>("LoadingControl", null);
        }
    }
}
