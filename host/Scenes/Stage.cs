// Stands in for the engine's "SnakeSence" scene file (not written): the stage's camera rig with
// MainSence and SnakeCanvas, the HUD that SnakeSenceControl looks up ("Canvas"), the item pool
// ("EffectPool"), the pause, loser, debut and mask canvases, the store and the achievement tips,
// with buttons, tweens and clip events joined the way the scene joins them (gaps.md E), and the
// stage's prefabs (tables.md 14).
using System.Collections.Generic;
using Common;
using SnakeSence;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        // Each space's rock: the corner cell (x, z) of a 3 x 3 block of obstacles.
        static readonly int[][] kStageRocks = { new[] { 40, 40 }, new[] { 44, 20 }, new[] { 20, 44 }, new[] { 48, 48 }, new[] { 8, 50 }, new[] { 50, 8 } };

        static void Stage()
        {
            GameObject ui;
            StageBuild(out ui);
        }

        /// <summary>The stage's set-up, shared with the tutorial: its MainSence, and its UI root in ui.</summary>
        static SnakeSence.MainSence StageBuild(out GameObject ui)
        {
            // The interface comes first, so that its camera is the first one (StoreCanvas uses it).
            ui = UIRoot();

            // The rig that MainSence keeps above the leader, with the cameras it sizes, and the
            // roots that the stage's objects are put under.
            SnakeSence.MainSence sence = Build.Child<SnakeSence.MainSence>("MainSence", null);
            SnakeCanvas snake = sence.gameObject.AddComponent<SnakeCanvas>();
            sence.m_TerrainCamera = Build.Child<Camera>("TerrainCamera", sence.gameObject);
            sence.m_MainCamera = Build.Child<Camera>("MainCamera", sence.gameObject);
            sence.m_EffectCamera = Build.Child<Camera>("EffectCamera", sence.gameObject);
            sence.m_Objects = Build.Obj("Objects", null).transform;
            sence.m_AvataMap = Build.Obj("AvataMap", null).transform;
            sence.m_DropObjects = Build.Obj("DropObjects", null).transform;
            sence.m_EffectObjects = Build.Obj("EffectObjects", null).transform;
            sence.m_BulletObjects = Build.Obj("BulletObjects", null).transform;
            sence.m_InvalidObjects = Build.Obj("InvalidObjects", null).transform;
            // Speed multiples under Bundle, Frozen, FrozenBullet, Bubble, SlowLine.
            sence.m_DebuffEffect = new[] { 0f, 0f, 0.3f, 0.6f, 0.5f };
            // Items are picked up within the leader's footprint (three cells wide).
            Build.Child<ItemSystem.GameItem>("EffectPool", null).m_ItemRadius = 0.3f;

            // The HUD: buff levels, coins, team, stage banner, score, kills, combo, progress, pause.
            GameObject hud = Build.Child<SenceSystem.SnakeSenceControl>("Canvas", ui).gameObject;
            foreach (string buff in new[] { "Attack", "AttackSpeed", "Def", "Cure" })
            {
                UISprite level = Build.Sprite("BuffLevel_" + buff, hud, "buff_" + buff);
                foreach (string mark in new[] { "_Lv1", "_Lv2", "_Lv3", "_Max", "_Flash" })
                {
                    Build.Sprite(buff + mark, level.gameObject, mark == "_Max" ? "max" : mark == "_Flash" ? "flash" : "pip").alpha = 0f;
                }
                Build.Fade(level.transform.GetChild(4).gameObject, 1f, 0f, 0.5f);
            }
            Build.Label("StateCoin", hud);
            Build.Label("StatePart", hud);
            Build.Tween<TweenPosition>(Build.Digits("MissionDesc", "Mission", 3, hud), 0.3f).to = new Vector3(0f, -100f, 0f);
            Build.Digits("StateScore", "Score", 6, hud);
            Build.Digits("NumKills", "Kills", 4, hud);
            Build.Tween<TweenScale>(Build.Digits("StateCombo", "Combo", 3, hud), 0.3f).from = Vector3.one * 1.5f;
            Build.Sprite("ComboFire", hud, "combo_fire");
            Build.Sprite("GameProgress", hud, "progress");
            Build.Sprite("PickUpEffect", hud, "pick_up");
            Build.Button("ReturnButton", hud, null);

            // SnakeCanvas's pop-ups: a colour's buff, misses, power-up timers, coins and experience.
            foreach (string buff in new[] { "Buff_Att", "Buff_AttackInterval", "Buff_Def", "Buff_Cure" })
            {
                UILabel label = Build.Label(buff, hud);
                label.alpha = 0f;
                BuffTips tips = label.gameObject.AddComponent<BuffTips>();
                Build.Fade(label.gameObject, 1f, 0f, 1.5f, tips.Hide);
                Build.Tween<TweenScale>(label.gameObject, 0.3f).from = Vector3.one * 0.5f;
            }
            GameObject misses = Build.Obj("MissTips", hud);
            for (int i = 0; i < 3; ++i)
            {
                StagePop("Miss" + i, misses, "miss", false);
            }
            Build.Sprite("MoveState", hud, "move");
            foreach (string state in new[] { "MagnetState", "ShieldState", "AttackSpeedState" })
            {
                UISprite icon = Build.Sprite(state, hud, state);
                icon.alpha = 0f;
                Build.Fade(icon.gameObject, 1f, 0f, 1f);
                UISprite blink = Build.Sprite(state + "Icon", icon.gameObject, state + "Icon");
                blink.alpha = 0f;
                Build.Fade(blink.gameObject, 1f, 0f, 0.5f);
            }
            snake.m_DropCoins = StagePop("DropCoins", hud, "coin", true);
            snake.m_GetExp = StagePop("GetExp", hud, "exp", true);

            // Pause: shown and hidden by its fade (on unscaled time while the game stands still).
            PauseCanvas pause = Build.Child<PauseCanvas>("PauseCanvas", ui);
            StagePanel(pause.gameObject, pause.OnAlphaFinish);
            Build.Sprite("Paused", pause.gameObject, "paused");
            Build.Button("PauseBack", pause.gameObject, g => pause.OnBack());
            Build.Button("PauseExit", pause.gameObject, g => pause.OnExit());
            sence.m_PauseCanvas = pause;

            // Defeat: the run's settlement, the revive for coins and the way out.
            LoserCanvas loser = Build.Child<LoserCanvas>("LoserCanvas", ui);
            StagePanel(loser.gameObject, loser.OnAlphaFinish);
            GameObject board = Build.Obj("LoserBoard", loser.gameObject);
            loser.m_MainTweenScale = Build.Tween<TweenScale>(board, 0.3f, loser.OnShow);
            loser.m_MainTweenScale.from = Vector3.one * 0.5f;
            loser.m_NewRecord = Build.Sprite("NewRecord", board, "new_record");
            loser.m_NewRecord.alpha = 0f;
            Build.Tween<TweenScale>(loser.m_NewRecord.gameObject, 0.3f).from = Vector3.one * 2f;
            loser.m_StageLabel = Build.Label("LoserStage", board);
            loser.m_GoldCoins = Build.Label("LoserCoins", board);
            loser.m_TotalKills = Build.Label("LoserKills", board);
            loser.m_ExpLabel = Build.Label("LoserExp", board);
            loser.m_TipsLabel = Build.Label("LoserTips", board);
            loser.m_TotalScore = Build.Digits("LoserScore", "LoserScore", 6, board).transform;
            loser.m_TopScore = Build.Digits("LoserTopScore", "LoserTopScore", 6, board).transform;
            loser.m_ReviveButton = Build.Button("ReviveButton", board, g => loser.DoRevive());
            loser.m_RaisedGold = Build.Label("ReviveCoins", loser.m_ReviveButton.gameObject);
            Build.Button("LoserExit", board, g => loser.OnExit());
            sence.m_LoserCanvas = loser;

            // A new hero's debut: fade in, then the board grows and its texts are filled in.
            DebutCanvas debut = Build.Child<DebutCanvas>("DebutCanvas", ui);
            StagePanel(debut.gameObject, debut.OnAlphaFinish);
            GameObject stand = Build.Obj("DebutBoard", debut.gameObject);
            debut.m_MainTweenScale = Build.Tween<TweenScale>(stand, 0.3f, debut.OnScaleFinish);
            debut.m_MainTweenScale.from = Vector3.one * 0.5f;
            debut.m_NewCharacter = Build.Obj("NewCharacter", stand).transform;
            debut.m_NextCharacter = Build.Obj("NextCharacter", stand).transform;
            debut.m_CharacterName = Build.Label("DebutName", stand);
            debut.m_NextCharacterDesc = Build.Label("NextDebut", stand);
            Build.Button("ContinueButton", stand, g => debut.OnContinue());
            sence.m_DebutCanvas = debut;

            // The black wipe between stages.
            SenceMask mask = Build.Child<SenceMask>("SenceMask", ui);
            mask.m_TextureMask = mask.gameObject.AddComponent<UITexture>();
            sence.m_SenceMask = mask;

            // The store that a revive short of coins opens, and the achievement pop-up.
            StoreCanvas store = StorePage(ui);
            Build.Button("StoreClose", store.gameObject, g => store.TryHide());
            sence.m_AchievementTips = AchievementTips(ui);
            return sence;
        }

        static void StagePrefabs()
        {
            for (int i = 0; i < kStageRocks.Length; ++i)
            {
                int id = i;
                Build.Prefab("space" + id, () => StageSpace(id));
            }
            for (int i = 1; i <= 5; ++i)
            {
                StageAvatar<PlayerAvatar>("character" + i);
            }
            for (int i = 0; i <= 3; ++i)
            {
                StageAvatar<GuardAvatar>("Monster" + i);
            }
            // Odd bullets play a clip for each way they fly; even ones turn to face it.
            for (int i = 0; i < Context.s_BulletPrefabFile.Length; ++i)
            {
                string name = "bullet" + i;
                bool animated = i % 2 == 1;
                Build.Prefab(name, () =>
                {
                    GameObject shot = Build.Obj(name, null);
                    shot.AddComponent<SpriteRenderer>();
                    if (animated)
                    {
                        shot.AddComponent<AnimatorBullet>().m_Animator = Build.Animator(shot, 0.3f, Globe.s_DirectionAction);
                    }
                    else
                    {
                        shot.AddComponent<Bullet>();
                    }
                    return shot;
                });
            }
            // Attack effects strike, finish and go back to their pool; hit effects go back to theirs.
            foreach (string path in Context.s_AttackEffectPrefabFile)
            {
                if (!path.EndsWith("/LaserEmitter"))
                {
                    StageClip(StageName(path), 0.5f, Build.Event(0.1f, "Attack"), Build.Event(0.4f, "FinishAttack"), Build.Event(0.5f, "DestroySelf"));
                }
            }
            foreach (string path in Context.s_HitEffectPrefabFile)
            {
                StageClip(StageName(path), 0.5f, Build.Event(0.5f, "DestroySelf"));
            }
            // Effects that the code makes and never destroys fade out by themselves.
            foreach (string name in new[] { "siwang", "linghun", "diaoluo", "AppearAnimation", "BombCircle", "Pit", "effect2", "effect3", "effect4", "effect5" })
            {
                StageFading(name, 1f);
            }
            StageFading("MagnetCircle", 5f);
            Build.Prefab("effect6", () =>
            {
                GameObject light = Build.Obj("effect6", null);
                Build.Obj("Light", light).AddComponent<Animator>().AddState("Light", 0.5f, false);
                return light;
            });
            for (int i = 0; i < 10; ++i)
            {
                string name = "item" + i;
                Build.Prefab(name, () => Build.Child<SpriteRenderer>(name, null).gameObject);
            }
            // The portal the team comes out of: it closes with its "end" clip.
            Build.Prefab("Portal", () =>
            {
                GameObject portal = Build.Child<Portal>("Portal", null).gameObject;
                Animator animator = Build.Animator(portal, 1f, "run");
                animator.AddState("end", 0.5f, false, Build.Event(0.5f, "DestroySelf"));
                return portal;
            });
        }

        /// <summary>A space: 64 x 64 cells of 0.2 around the middle (space 0: 64 x 80), one rock, born cells.</summary>
        static GameObject StageSpace(int id)
        {
            GameObject space = Build.Obj("space" + id, null);
            ChunkSpace chunk = space.AddComponent<ChunkSpace>();
            chunk.m_BackgroundMusic = "bg" + (id + 2);
            ChunkTerrain terrain = chunk.m_TerrainChunk = Build.Child<ChunkTerrain>("Terrain", space);
            // Space 0 (stage 1's) is also the tutorial's: 16 more rows toward the front (-z), for
            // its walk of 30 rows back and about 60 forward; the rest lies where it does in the others.
            int front = id == 0 ? 16 : 0;
            terrain.m_GridSize = 0.2f;
            terrain.m_GridX = 64;
            terrain.m_GridZ = 64 + front;
            terrain.m_Origin = new Vector3(-6.3f, 0f, -6.3f - front * terrain.m_GridSize);
            List<int> rock = new List<int>();
            for (int i = 0; i < 9; ++i)
            {
                rock.Add(kStageRocks[id][0] + i % 3 + (kStageRocks[id][1] + front + i / 3) * terrain.m_GridX);
            }
            terrain.m_Obstacles = rock.ToArray();
            terrain.m_MaxGuards = 4;
            terrain.m_PlayerBornX = 16;
            terrain.m_PlayerBornZ = 24 + front;
            terrain.m_GuardBornGrids = new int[0];
            terrain.m_BornDistance = 10;
            return space;
        }

        /// <summary>A hero or monster: its script, the four walking clips, and a sprite to tint and sort.</summary>
        static void StageAvatar<T>(string name) where T : Avatar
        {
            Build.Prefab(name, () =>
            {
                GameObject avatar = Build.Child<T>(name, null).gameObject;
                Build.Animator(avatar, 0.5f, Globe.s_DirectionAction);
                avatar.AddComponent<SortSprite>().m_SpriteRenderer = Build.Child<SpriteRenderer>("Sprite", avatar);
                return avatar;
            });
        }

        /// <summary>An effect whose clip (on its sprite) sends its events through AnimationTrack to AnimationOwner.</summary>
        static void StageClip(string name, float length, params KeyValuePair<float, string>[] events)
        {
            Build.Prefab(name, () =>
            {
                GameObject effect = Build.Obj(name, null);
                SpriteRenderer sprite = Build.Child<SpriteRenderer>("Sprite", effect);
                // Looping, so that a pooled copy plays again from the start when it is taken out.
                sprite.gameObject.AddComponent<Animator>().AddState("Play", length, true, events);
                effect.AddComponent<AnimationOwner>().m_AnimationTrack = sprite.gameObject.AddComponent<AnimationTrack>();
                return effect;
            });
        }

        static void StageFading(string name, float life)
        {
            Build.Prefab(name, () =>
            {
                GameObject effect = Build.Child<SpriteRenderer>(name, null).gameObject;
                effect.AddComponent<SpriteRendererLife>().m_LifeTime = life;
                return effect;
            });
        }

        static string StageName(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>A row of digit sprites, one a decimal place.</summary>
        /// <summary>A canvas hidden until its panel fades in.</summary>
        static void StagePanel(GameObject go, EventDelegate.Callback onFinished)
        {
            go.AddComponent<UIPanel>().alpha = 0f;
            Build.Fade(go, 0f, 1f, 0.3f, onFinished);
        }

        /// <summary>A number that pops up over the field and fades (DropCoins); hidden when faded.</summary>
        static DropCoins StagePop(string name, GameObject parent, string sprite, bool label)
        {
            DropCoins pop = Build.Child<DropCoins>(name, parent);
            pop.gameObject.AddComponent<UIPanel>().alpha = 0f;
            Build.Fade(pop.gameObject, 1f, 0f, 1f, pop.Hide);
            Build.Tween<TweenScale>(pop.gameObject, 0.2f).from = Vector3.one * 0.5f;
            Build.Sprite(name + "Icon", pop.gameObject, sprite);
            if (label)
            {
                pop.m_TextLabel = Build.Label(name + "Label", pop.gameObject);
            }
            return pop;
        }
    }
}
