// Stands in for the engine's "PrepareSence" scene file (not written): the screen before a run
// (hunters, buffs, a later mission, Play) with its store page and achievement tips, and its prefabs.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static readonly string[] kPrepareBuffs = { "Attack", "AttackSpeed", "Defense", "Cure" };

        static void Prepare()
        {
            GameObject root = Build.Obj("UI Root", null);
            root.layer = LayerMask.NameToLayer("UI");
            root.transform.localScale = Vector3.one * (2f / 640f);
            root.AddComponent<UIRoot>().activeHeight = 640;
            Build.Child<Camera>("Camera", root).orthographicSize = 1f;

            // Everything that PrepareSenceControl looks up; its panel is shown by LoadData.
            SenceSystem.PrepareSenceControl control = Build.Child<SenceSystem.PrepareSenceControl>("PrepareSence", root);
            GameObject ui = control.gameObject;
            ui.AddComponent<UIPanel>().alpha = 0f;
            Build.Child<UITexture>("BG", Build.Obj("canvas_bg", ui));
            Build.Label("State_Coin", ui);
            Build.Label("State_Characters", ui);
            PrepareDigits("State_Mission", "Mission_Digit", 3, ui);
            PrepareDigits("State_Top_Mission", "TopMission_Digit", 3, ui);
            PrepareDigits("State_Killeds", "Kills_Digit", 5, ui);

            // Child 0: the later mission's price; children 1-5: the next buff's price.
            GameObject prices = Build.Obj("State_BuffCoin", ui);
            Build.Label("Mission_Coin", prices);
            foreach (string name in new[] { "Attack", "AttackSpeed", "Defense", "Cure", "Speed" })
            {
                Build.Label("Buff_Coin_" + name, prices);
            }

            // An aura icon each: three level pips, the top-level mark and a flash (child 4).
            GameObject auras = Build.Obj("State_Buff", ui);
            foreach (string name in kPrepareBuffs)
            {
                UISprite icon = Build.Sprite("Aura_" + name, auras, "aura_" + name);
                icon.alpha = 0f;
                foreach (string mark in new[] { "Lv1", "Lv2", "Lv3", "Max" })
                {
                    Build.Sprite(name + "_" + mark, icon.gameObject, mark == "Max" ? "max" : "pip").alpha = 0f;
                }
                UISprite flash = Build.Sprite(name + "_Flash", icon.gameObject, "flash");
                flash.alpha = 0f;
                PrepareFade(flash.gameObject, 0.5f, 1f, 0f, null);
            }

            // The buff buttons in PayBuff order, each with its bought mark and next-level label.
            GameObject buffs = Build.Obj("BuffButton", ui);
            foreach (string name in new[] { "Button_Att", "Button_Attspe", "Button_Def", "Button_Hp", "Button_Spe" })
            {
                GameObject button = Build.Button(name, buffs, null).gameObject;
                Build.Sprite("overload", button, "overload").gameObject.SetActive(false);
                Build.Label("Label", button);
            }
            foreach (string name in new[] { "Attack", "AttackSpeed", "Defense", "Cure", "Move" })
            {
                TweenPosition tip = Build.Tween<TweenPosition>(Build.Label("Buff_Tips_" + name, ui).gameObject, 1f);
                tip.to = new Vector3(0f, 40f, 0f);
            }

            Build.Obj("Canvas_hunter", ui);
            Build.Label("AddHeroCoin", Build.Button("Button_AddHunter", ui, null).gameObject);
            Build.Button("Button_Mission", ui, null);
            Build.Button("Button_Play", ui, null);

            // The back key's hint: its text from the globe table; sampled at its end on the first
            // frame, so that a back key fades it in from that frame on.
            UILabel quit = Build.Label("PrepareSenceQuit", ui);
            quit.gameObject.AddComponent<SnakeSence.TutorialText>().m_SelfText = Common.Globe.GlobeInformation.PrepareSenceQuit;
            quit.alpha = 0f;
            TweenAlpha hint = PrepareFade(quit.gameObject, 2f, 1f, 0f, null);
            hint.tweenFactor = 1f;
            hint.enabled = true;

            // The store page that opens when coins are short.
            GameObject store = Build.Obj(Common.Globe.s_StorePage, root);
            Common.StoreCanvas canvas = store.AddComponent<Common.StoreCanvas>();
            store.AddComponent<UIPanel>().alpha = 0f;
            PrepareFade(store, 0.3f, 0f, 1f, null);
            UISprite message = Build.Sprite("PayMessage", store, "PayMessage");
            message.alpha = 0f;
            TweenAlpha wait = PrepareFade(message.gameObject, 0.3f, 0f, 1f, canvas.OnPayMessageAlpha);
            // NGUI fades child widgets with their parent's alpha; the stand-in's widgets do not.
            UILabel waitLabel = Build.Label("Label", message.gameObject);
            waitLabel.alpha = 0f;
            EventDelegate.Add(wait.onFinished, () => waitLabel.alpha = message.alpha);
            for (int i = 0; i < 4; ++i)
            {
                GameObject button = Build.Button("Button_Commodity" + i, store, canvas.OnButtonClick).gameObject;
                Build.Label("Price", button);
                Build.Sprite("Currency", button, "135");
                Build.Sprite("Coins", button, "" + (137 + i));
            }

            // The achievement pop-up: shown at once, then fading out.
            GameObject popup = Build.Obj("AchievementTips", root);
            Common.AchievementTips tips = popup.AddComponent<Common.AchievementTips>();
            popup.AddComponent<UIPanel>().alpha = 0f;
            tips.m_BackgroundTweenAlpha = PrepareFade(popup, 3f, 1f, 0f, null);
            tips.m_IconSprite = Build.Sprite("Achievement_Icon", popup);
            tips.m_NameLabel = Build.Label("Achievement_Name", popup);
            tips.m_TextLabel = Build.Label("Achievement_Text", popup);
            UISprite shine = Build.Sprite("Achievement_Flash", popup, "flash");
            shine.alpha = 0f;
            tips.m_FlashTweenAlpha = PrepareFade(shine.gameObject, 0.5f, 1f, 0f, null);
            control.m_AchievementTips = tips;
        }

        static void PreparePrefabs()
        {
            Build.Blank("sudu");
            Build.Blank("PrepareAppearAnimation");
        }

        /// <summary>A row of digit sprites, one a decimal place.</summary>
        static void PrepareDigits(string name, string digit, int count, GameObject parent)
        {
            GameObject row = Build.Obj(name, parent);
            for (int i = 0; i < count; ++i)
            {
                Build.Sprite(digit + i, row);
            }
        }

        static TweenAlpha PrepareFade(GameObject go, float duration, float from, float to, EventDelegate.Callback onFinished)
        {
            TweenAlpha tween = Build.Tween<TweenAlpha>(go, duration, onFinished);
            tween.from = from;
            tween.to = to;
            return tween;
        }
    }
}
