// Stands in for the engine's "MainSence" scene file (not written): the menu's pages, coin bar,
// store and achievement tips, with what the code looks up, buttons and tweens joined the way the
// scene joins them (gaps.md E), and the menu's prefabs.
using System;
using Common;
using MainSence;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the main menu in code. Menu hangs the RootSence controller, the coin bar and one
        /// object per page under the UI root, and wires every button and tap to its page's handler.
        /// It also sets up the fades, slides and pulses that the pages play later, while
        /// MenuPrefabs registers the prefabs the pages create by name. The object names must stay
        /// as spelled, since they are what the menu code looks up. The Menu* helpers below build
        /// the shapes that repeat: pages, centring grids, numbered sprite rows, rising labels,
        /// sliders and taps, and kMenuAuras gives the four aura entries in the order they are built
        /// under AuraState.
        /// </summary>
        static readonly string[] kMenuAuras = { "Att", "AttSpeed", "Defense", "ReplyBlood" };

        static void Menu()
        {
            // Every page, the coin bar and the Game Center message hang under this root.
            GameObject ui = UIRoot();
            // Built once inside BuildAsset so it stays an inert template with no lifecycle; the
            // same object goes to both the hero grid and the upgrade page below.
            GameObject lockPrefab = EnginePlayer.BuildAsset(MenuLock);

            // Made before RootSence so it can be handed to root.m_AchievementTips right after.
            AchievementTips tips = AchievementTips(ui);

            RootSence root = Build.Child<RootSence>("RootSence", ui);
            root.m_AchievementTips = tips;
            Build.Child<MeshRenderer>(RootSence.kBackground, ui);

            // The coin bar, shown from the start screen on.
            GameObject coinBar = Build.Obj(RootSence.kCoinPage, ui);
            coinBar.AddComponent<UIPanel>();
            // A tap on the coin bar opens the store through RootSence.
            GameObject coinButton = Build.Button("CoinButton", coinBar, g => root.OnOpenStorePage()).gameObject;
            Build.Sprite("Sprite", coinButton, "coin");
            Build.Label(RootSence.kPlayerCoin, coinButton);
            // Both holders get three rising, fading labels; see MenuFloatingLabels.
            MenuFloatingLabels("IncCoins", coinBar);
            MenuFloatingLabels("DecCoins", coinBar);
            UILabel gameCenter = Build.Label(RootSence.kGameCenterMessage, ui);
            // Starts at alpha 0, so the message stays hidden until its prepared fade (1 to 0 over
            // 2 seconds) is played.
            gameCenter.alpha = 0f;
            Build.Fade(gameCenter.gameObject, 1f, 0f, 2f);

            // Start screen: a tap on the cover leaves it.
            StartPage start = MenuPage<StartPage>(RootSence.kStartPage, ui);
            start.gameObject.AddComponent<UIPanel>();
            start.m_CoverTexture = Build.Child<UITexture>("Cover", start.gameObject);
            start.m_LogoTexture = Build.Child<UITexture>("Logo", start.gameObject);
            // Both the cover and the TapToStart sprite hide the start page; MenuOnTap gives each a
            // collider so the tap is caught.
            MenuOnTap(start.m_CoverTexture.gameObject, g => start.Hide());
            MenuOnTap(Build.Sprite("TapToStart", start.gameObject, "TapToStart").gameObject, g => start.Hide());

            // Character page: the hero grid, the chosen hero's information and the page buttons.
            CharacterPage character = MenuPage<CharacterPage>(RootSence.kCharacterPage, ui);
            GameObject cp = character.gameObject;
            Build.Sprite("Character_BG", cp, "Character_BG");
            // Hero cells are 500 apart, and HeroSelect receives the shared lock template.
            MenuGrid<HeroSelect>("HeroGrid", cp, 500f).m_CharacterLock = lockPrefab;
            Build.Label("character_name", cp);
            Build.Label("character_lock_msg", cp);
            character.m_CharacterLevel = Build.Sprite("CharacterLevel", cp);
            character.m_MaxLevel = Build.Sprite("CharacterMaxLevel", cp, "max_level");
            GameObject expBox = Build.Sprite("ExpBox", cp, "ExpBox").gameObject;
            // The bar and GetCoinsLabel are children of ExpBox, so they move with it.
            character.m_CharacterExp = Build.Sprite("CharacterExp", expBox, "exp_bar");
            Build.Label("GetCoinsLabel", expBox);
            // This button and the page buttons below share character.OnButtonClick, which receives
            // the clicked GameObject.
            Build.Button("UpgradeCharacterBtn", expBox, character.OnButtonClick);
            character.m_AttState = MenuState("AttState", "Attack", cp);
            character.m_DefState = MenuState("DefState", "Defence", cp);
            character.m_KillsState = MenuState("KillsState", "Kills", cp);
            character.m_PayCharacterCoins = Build.Label("PayCharacterCoins", cp);
            UILabel expLabel = Build.Label("ExpLabel", cp);
            // Hidden at first. When played, it fades from 1 to 0 while rising to (0, 60, 0), both
            // over 1.5 seconds, and the end of the fade calls OnTweenEvent with the label.
            expLabel.alpha = 0f;
            Build.Fade(expLabel.gameObject, 1f, 0f, 1.5f, () => character.OnTweenEvent(expLabel.gameObject));
            Build.Tween<TweenPosition>(expLabel.gameObject, 1.5f).to = new Vector3(0f, 60f, 0f);
            MenuButtons(cp, character.OnButtonClick, "PlayButton", "UnlcokCharacterBtn", "IntroductionButton",
                "AchievementButton", "EmailButton", "OptionsButton", "OpenXLiveButton", "IOS_GameCenterButton", "GooglePlayButton");
            // Each price label is a child of its button, so it sits on the button and moves with
            // it.
            Build.Label("AuraPayLabel", Build.Button("AuraButton", cp, character.OnButtonClick).gameObject);
            Build.Label("ItemPayLabel", Build.Button("ShopButton", cp, character.OnButtonClick).gameObject);
            // This one toggles the description directly instead of going through OnButtonClick.
            Build.Button("DescriptionButton", cp, g => character.SwitchDescription());

            // Upgrade page: the hero's place, its levels (chain of 2 rows) and the level-up.
            UpgradePage upgrade = MenuPage<UpgradePage>(RootSence.kUpgradePage, ui);
            GameObject up = upgrade.gameObject;
            // The page scales in from 0.8 over 0.2 seconds.
            Build.Tween<TweenScale>(up, 0.2f).from = Vector3.one * 0.8f;
            upgrade.m_CharacterLock = lockPrefab;
            Build.Obj("HeroLocal", up);
            GameObject state = Build.Obj("UpgradeState", up);
            Build.Label("Description", state);
            Build.Sprite("Level", state);
            Build.Sprite("MaxLevel", state, "max_level");
            Build.Sprite("Exp", state, "exp_bar");
            Build.Label("Coin", state);
            // Gives Star0 and Star1 under the Star object, because MenuRow counts from 0.
            MenuRow("Star", Build.Obj("Star", state), 2, "star");
            GameObject levels = Build.Obj("LevelDescription", state);
            // LevelDescription1 and LevelDescription2 are counted from 1, and each carries a
            // hidden effect sprite with a 1 second fade from 1 to 0.
            for (int i = 1; i <= 2; ++i)
            {
                UISprite effect = Build.Sprite("effect", Build.Label("LevelDescription" + i, levels).gameObject, "effect");
                effect.alpha = 0f;
                Build.Fade(effect.gameObject, 1f, 0f, 1f);
            }
            MenuPulse(Build.Button("CharacterLevelUpBtn", up, upgrade.OnButtonClick));
            Build.Button("UpgradeBack", up, upgrade.OnButtonClick);

            // Aura page: AuraState's children in BuffType order (title, number, stars, price, button).
            AuraPage aura = MenuPage<AuraPage>(RootSence.kAuraPage, ui);
            GameObject auraState = Build.Obj("AuraState", aura.gameObject);
            // For "Att" this gives AttInfo holding AttTitle, AttNumber, AttStars (with AttStar0 to
            // AttStar4), AttPrice and the pulsing button AuraAtt, all sent to aura.OnButtonClick.
            foreach (string kind in kMenuAuras)
            {
                GameObject entry = Build.Obj(kind + "Info", auraState);
                Build.Label(kind + "Title", entry);
                Build.Label(kind + "Number", entry);
                MenuRow(kind + "Star", Build.Obj(kind + "Stars", entry), 5, "star");
                Build.Label(kind + "Price", entry);
                MenuPulse(Build.Button("Aura" + kind, entry, aura.OnButtonClick));
            }
            Build.Button("AuraBack", aura.gameObject, aura.OnButtonClick);

            // Shop page: the item grid is filled with copies of the prototype (outside the grid).
            ShopPage shop = MenuPage<ShopPage>(RootSence.kShopPage, ui);
            MenuGrid<ItemSelect>("ItemGrid", shop.gameObject, 350f);
            GameObject item = Build.Sprite("ShopItemPrototype", shop.gameObject, "ShopItem").gameObject;
            // The centring lookup runs on each tap against the object's parent at that moment, so
            // copies placed under ItemGrid centre through its UICenterOnChild.
            MenuCenterOnClick(item);
            Build.Label("Name", item);
            Build.Label("Description", item);
            Build.Label("Coin", item);
            // Five level pips, Pip0 to Pip4, under Level.
            MenuRow("Pip", Build.Obj("Level", item), 5, "pip");
            MenuPulse(Build.Button("ShopUpgrade", shop.gameObject, shop.OnButtonClick));
            Build.Button("ShopBack", shop.gameObject, shop.OnButtonClick);

            OptionsPage options = MenuPage<OptionsPage>(RootSence.kOptionsPage, ui);
            MenuSlider("MusicSlider", "MusicVolume", options.gameObject);
            MenuSlider("SoundSlider", "SoundVolume", options.gameObject);
            MenuButtons(options.gameObject, options.OnButtonClick, "OptionsTutorial", "OptionsRestore", "OptionsBack");

            EmailPage email = MenuPage<EmailPage>(RootSence.kEmailPage, ui);
            Build.Child<UITexture>("EmailLogo", email.gameObject);
            Build.Button("EmailBack", email.gameObject, email.OnButtonClick);

            AchievementPage achievements = MenuPage<AchievementPage>(RootSence.kAchievementPage, ui);
            GameObject ap = achievements.gameObject;
            achievements.m_ProgressBar = Build.Sprite("ProgressBar", ap, "progress");
            achievements.m_ProgressText = Build.Label("ProgressText", ap);
            achievements.m_SelfGrid = Build.Child<UIGrid>("AchievementGrid", ap);
            // Achievement rows are stacked 120 apart.
            achievements.m_SelfGrid.cellHeight = 120f;
            // Rows are copies of this inert template, which is built once.
            achievements.m_GridItem = EnginePlayer.BuildAsset(MenuAchievementItem);
            Build.Button("AchievementBack", ap, achievements.OnButtonClick);

            StoreCanvas store = StorePage(ui);
            // The store's close button goes through TryHide rather than a page handler.
            Build.Button("StoreClose", store.gameObject, g => store.TryHide());
        }

        static void MenuPrefabs()
        {
            // MenuCenterOnClick returns its object, so the whole chain serves as the prefab's
            // builder.
            Build.Prefab("HeroItem", () => MenuCenterOnClick(Build.Sprite("HeroItem", null, "HeroItem").gameObject));
            for (int i = 1; i <= 5; ++i)
            {
                // A root Animator (the prepare scene plays "Right" on it) and the hero's sprite below.
                string name = "Debut" + i;
                // name is declared inside the loop, so each builder keeps its own Debut1 to Debut5
                // even when it runs later.
                Build.Prefab(name, () =>
                {
                    GameObject debut = Build.Obj(name, null);
                    // Its states are the names in Globe.s_DirectionAction.
                    Build.Animator(debut, 1f, Globe.s_DirectionAction);
                    Build.Child<SpriteRenderer>("Sprite", debut);
                    return debut;
                });
            }
            for (int i = 0; i < 4; ++i)
            {
                // Aura0 to Aura3, without a sprite.
                MenuAnimated("Aura" + i, false, "Idle");
            }
            // One ShopItemN per item, each with a SpriteRenderer to tint; when ItemNumber is 0,
            // none is made.
            for (int i = 0; i < CommonRescource.Context.ItemNumber; ++i)
            {
                MenuAnimated("ShopItem" + i, true, "Idle");
            }
            // One prefab with the two states Idle0 and Idle1.
            MenuAnimated("UpgradeEffect", false, "Idle0", "Idle1");
        }

        static T MenuPage<T>(string name, GameObject parent) where T : Component
        {
            return Build.Obj(name, parent, new Vector3(0f, 0f, 1000f)).AddComponent<T>();
        }

        static T MenuGrid<T>(string name, GameObject parent, float cellWidth) where T : Component
        {
            T select = Build.Child<T>(name, parent);
            // UIGrid spaces the children by cellWidth, and UICenterOnChild is what
            // MenuCenterOnClick looks up on the parent of a tapped child.
            select.gameObject.AddComponent<UIGrid>().cellWidth = cellWidth;
            select.gameObject.AddComponent<UICenterOnChild>();
            return select;
        }

        static void MenuButtons(GameObject parent, UIEventListener.VoidDelegate onClick, params string[] names)
        {
            foreach (string name in names)
            {
                Build.Button(name, parent, onClick);
            }
        }

        static void MenuOnTap(GameObject go, UIEventListener.VoidDelegate onClick)
        {
            // NGUI sends clicks only to objects that have a collider.
            go.AddComponent<BoxCollider>();
            // UIEventListener.Get reuses or adds the listener, and the assignment replaces any
            // click handler set before.
            UIEventListener.Get(go).onClick = onClick;
        }

        /// <summary>A list item that a tap centres in its grid (NGUI's UICenterOnClick).</summary>
        static GameObject MenuCenterOnClick(GameObject go)
        {
            // At tap time the parent must hold a UICenterOnChild, as the grids from MenuGrid do.
            MenuOnTap(go, g => g.transform.parent.GetComponent<UICenterOnChild>().CenterOn(g.transform));
            return go;
        }

        /// <summary>The swelling of a button that can be afforded.</summary>
        static void MenuPulse(UIButton button)
        {
            // When played, the button grows to 1.1 times its size over 0.5 seconds.
            Build.Tween<TweenScale>(button.gameObject, 0.5f).to = Vector3.one * 1.1f;
        }

        /// <summary>A hero's state box: its value in a label below.</summary>
        static GameObject MenuState(string name, string label, GameObject parent)
        {
            GameObject box = Build.Obj(name, parent);
            // The box itself carries no text; its child label is named after the caption, for
            // example Attack under AttState.
            Build.Label(label, box);
            return box;
        }

        static void MenuRow(string prefix, GameObject parent, int count, string sprite)
        {
            for (int i = 0; i < count; ++i)
            {
                // Names run from prefix0, so prefix Pip with count 5 gives Pip0 to Pip4.
                Build.Sprite(prefix + i, parent, sprite);
            }
        }

        /// <summary>The +N / -N labels that rise and fade beside the coins.</summary>
        static void MenuFloatingLabels(string name, GameObject parent)
        {
            GameObject holder = Build.Obj(name, parent);
            for (int i = 0; i < 3; ++i)
            {
                // Three labels per holder, IncCoins0 to IncCoins2 and DecCoins0 to DecCoins2, each
                // fading over 1 second while rising to (0, 40, 0).
                UILabel label = Build.Label(name + i, holder);
                Build.Fade(label.gameObject, 1f, 0f, 1f);
                Build.Tween<TweenPosition>(label.gameObject, 1f).to = new Vector3(0f, 40f, 0f);
            }
        }

        /// <summary>A slider with its value in a label; a tap lowers it a quarter (from 0 back to full), as a drag would.</summary>
        static void MenuSlider(string name, string label, GameObject parent)
        {
            UISlider slider = Build.Child<UISlider>(name, parent);
            // Shows 100% until the slider first changes.
            UILabel value = Build.Label(label, slider.gameObject, "100%");
            // Rounds to a whole percent, so a value of 0.75 shows 75%.
            EventDelegate.Add(slider.onChange, () => value.text = (int)Math.Round(slider.value * 100f) + "%");
            // Each tap steps the value 1, 0.75, 0.5, 0.25, 0 and then back to 1; quarters are
            // exact in float, so the value reaches 0 exactly and wraps.
            MenuOnTap(slider.gameObject, g => slider.value = slider.value <= 0f ? 1f : slider.value - 0.25f);
        }

        /// <summary>The lock shown over a locked hero (HeroSelect's and UpgradePage's m_CharacterLock).</summary>
        static GameObject MenuLock()
        {
            GameObject lockObject = Build.Obj("Lock", null);
            // The panel's alpha of 0 keeps the lock invisible while it stays at 0.
            lockObject.AddComponent<UIPanel>().alpha = 0f;
            Build.Sprite("LockIcon", lockObject, "lock");
            return lockObject;
        }

        /// <summary>A row of the achievement list (AchievementPage.m_GridItem).</summary>
        static GameObject MenuAchievementItem()
        {
            GameObject item = Build.Sprite("AchievementItem", null, "AchievementItem").gameObject;
            // The row's collider lets it receive taps.
            item.AddComponent<BoxCollider>();
            Build.Label("name", item);
            Build.Label("desc", item);
            Build.Sprite("icon", item);
            // The complete mark starts hidden.
            Build.Sprite("complete", item).alpha = 0f;
            // The GetButton's caption label is its child.
            Build.Label("Label", Build.Button("GetButton", item, null).gameObject);
            return item;
        }

        /// <summary>A prefab whose root Animator plays those states (and a sprite to tint).</summary>
        static void MenuAnimated(string name, bool sprite, params string[] states)
        {
            Build.Prefab(name, () =>
            {
                GameObject go = Build.Obj(name, null);
                Build.Animator(go, 1f, states);
                if (sprite)
                {
                    // The sprite flag adds a SpriteRenderer on the root, as the shop items use.
                    go.AddComponent<SpriteRenderer>();
                }
                return go;
            });
        }
    }
}
