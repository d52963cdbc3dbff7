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
            GameObject root = UIRoot();

            // Everything that PrepareSenceControl looks up; its panel is shown by LoadData.
            SenceSystem.PrepareSenceControl control = Build.Child<SenceSystem.PrepareSenceControl>("PrepareSence", root);
            GameObject ui = control.gameObject;
            ui.AddComponent<UIPanel>().alpha = 0f;
            Build.Child<UITexture>("BG", Build.Obj("canvas_bg", ui));
            Build.Label("State_Coin", ui);
            Build.Label("State_Characters", ui);
            Build.Digits("State_Mission", "Mission_Digit", 3, ui);
            Build.Digits("State_Top_Mission", "TopMission_Digit", 3, ui);
            Build.Digits("State_Killeds", "Kills_Digit", 5, ui);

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
                Build.Fade(flash.gameObject, 1f, 0f, 0.5f);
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
            TweenAlpha hint = Build.Fade(quit.gameObject, 1f, 0f, 2f);
            hint.tweenFactor = 1f;
            hint.enabled = true;

            // The store page that opens when coins are short, and the achievement pop-up.
            StorePage(root);
            Common.AchievementTips tips = AchievementTips(root);
            control.m_AchievementTips = tips;
        }

        static void PreparePrefabs()
        {
            Build.Blank("sudu");
            Build.Blank("PrepareAppearAnimation");
        }
    }
}
