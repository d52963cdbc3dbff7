using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Common;
using Host;
using ItemSystem;
using SnakeSence;
using UnityEngine;
using Xunit;
using Direction = Common.Globe.Direction;
using Sence = SnakeSence.MainSence;

namespace Tests
{
    public class StageTests
    {
        static PlayerData Data { get { return PlayerData.instance; } }
        static IClientShell Shell { get { return Sence.instance.clientShell; } }
        static SenceData Run { get { return Sence.instance.senceData; } }
        static GameItem Items { get { return GameObject.Find("EffectPool").GetComponent<GameItem>(); } }
        static ChunkTerrain Terrain { get { return Sence.instance.space.m_TerrainChunk; } }

        static bool Running { get { return Sence.instance != null && Shell != null && Shell.state == IClientShell.State.Running; } }

        /// <summary>Character page → Play → the prepare scene's taps → Play, until the stage runs.</summary>
        static void Enter(int coins, params string[] prepare)
        {
            Harness.Menu(coins);
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2");
            Harness.Run(prepare);
            Harness.Run("tap Button_Play");
            Assert.True(Until(() => Running, 5));
        }

        /// <summary>Runs frames until the condition holds, at most that many seconds.</summary>
        static bool Until(Func<bool> condition, float seconds)
        {
            for (int i = 0; i < seconds / Game.kStep && !condition(); ++i) Game.Frames(1);
            return condition();
        }

        static bool Shown(string name) { return Harness.Run("show").Contains("  " + name + ": "); }

        /// <summary>The next monster team to enter the field.</summary>
        static Avatar NextGuard()
        {
            int seen = Shell.guardAvatars.Count;
            Assert.True(Until(() => Shell.guardAvatars.Count > seen, 10));
            return Shell.guardAvatars[seen];
        }

        /// <summary>The oldest monster team on the field, or else the next to enter.</summary>
        static Avatar AnyGuard() { return Shell.guardAvatars.Count > 0 ? Shell.guardAvatars[0] : NextGuard(); }

        /// <summary>Holds a team where it stands: the Bundle debuff stops it walking, not attacking.</summary>
        static void Hold(Avatar leader) { leader.StartupDebuff(Context.Debuff.Bundle, 600f); }

        /// <summary>Sets a monster team's head down on a cell, facing one way, held there.</summary>
        static void Put(Avatar guard, int x, int z, Direction facing)
        {
            guard.OnExitSpace();
            guard.terrain = Terrain;
            guard.OnEnterSpace(Terrain.GetGrid(x, z).position);
            guard.state = Avatar.State.EnterSence;
            guard.SetDirection(facing);
            Hold(guard);
        }

        /// <summary>Kills the oldest monster team a few cells ahead of the walking leader.</summary>
        static void KillAhead(int cells)
        {
            Avatar guard = AnyGuard(), leader = Shell.player;
            Direction d = leader.direction;
            Put(guard, leader.gridX + cells * (d == Direction.Left ? -1 : d == Direction.Right ? 1 : 0),
                leader.gridZ + cells * (d == Direction.Forward ? -1 : d == Direction.Backward ? 1 : 0), Direction.Backward);
            guard.hp = 0f;
            Harness.Run("wait 0.1");
        }

        /// <summary>A team's members, head first.</summary>
        static List<Avatar> Chain(Avatar head)
        {
            List<Avatar> chain = new List<Avatar>();
            for (Avatar a = head; a != null; a = a.next) chain.Add(a);
            return chain;
        }

        static List<int> Kinds(Avatar head) { return Chain(head).Select(a => a.identity).ToList(); }

        class Seen { public string Name, Facing; public int X, Z; }

        /// <summary>The avatars that `show` lists: name: hp N at X,Z Direction.</summary>
        static List<Seen> Avatars(string screen)
        {
            return Regex.Matches(screen, @"^\s+(\w+): hp -?\d+ at (-?\d+),(-?\d+) (\w+)$", RegexOptions.Multiline).Cast<Match>()
                .Select(m => new Seen { Name = m.Groups[1].Value, X = int.Parse(m.Groups[2].Value), Z = int.Parse(m.Groups[3].Value), Facing = m.Groups[4].Value }).ToList();
        }

        [Fact]
        public void TheTeamComesOutOfThePortalWalksAndTrailsItsLeaderThroughASwipedTurn()
        {
            Enter(1000, "tap Button_AddHunter", "tap Button_AddHunter");
            int bornX = Terrain.m_PlayerBornX, bornZ = Terrain.m_PlayerBornZ;
            List<Seen> team = Avatars(Harness.Run("show"));
            Assert.Equal(new[] { "character1", "character2", "character3" }, team.Select(a => a.Name));
            Assert.All(team, a => Assert.True(a.X == bornX && a.Z == bornZ));
            Assert.Equal(bornZ + 4, Terrain.GetGridZ(GameObject.Find("PlayerPortal").transform.position));
            // Walking Forward (toward lower z), one behind the other in the leader's column.
            team = Avatars(Harness.Run("wait 1", "show"));
            Assert.All(team, a => Assert.True(a.X == bornX && a.Facing == "Forward"));
            Assert.True(team[0].Z < team[1].Z && team[1].Z < team[2].Z && team[2].Z < bornZ);
            Assert.Contains(Shell.player, Terrain.GetGrid(Shell.player.gridX, Shell.player.gridZ).playerAvatar);
            // A swipe turns the leader; the followers turn where it turned.
            team = Avatars(Harness.Run("swipe right", "wait 1.5", "show"));
            Assert.All(team, a => Assert.True(a.Z == team[0].Z && a.Facing == "Right"));
            Assert.True(team[0].X > team[1].X && team[1].X > team[2].X && team[2].X > bornX);
            // The portal has closed behind the last of them.
            Assert.Null(GameObject.Find("PlayerPortal"));
        }

        [Fact]
        public void MonstersEnterByTheStageRulesFightTheTeamAndPayForTheirDeaths()
        {
            Enter(1000, "tap Button_AddHunter", "tap Button_AddHunter");
            Harness.Run("wait 1");
            List<Avatar> team = Chain(Shell.player);
            Hold(Shell.player);
            // Stage 1 is space 0: of its rows only the guard (1) is open to stage 1; the boss (9) comes last.
            Avatar guard = NextGuard();
            Assert.Equal(1, guard.identity);
            Put(guard, Shell.player.gridX, Shell.player.gridZ - 3, Direction.Backward);
            guard.hp = 200f;
            // Every change of hit points while they fight, the guard's first.
            team.Insert(0, guard);
            HashSet<float>[] changes = team.Select(a => new HashSet<float>()).ToArray();
            float[] hp = team.Select(a => a.hp).ToArray();
            int coins = Data.coin;
            Assert.True(Until(() =>
            {
                for (int i = 0; i < team.Count; ++i)
                {
                    if (team[i].hp != hp[i]) changes[i].Add(team[i].hp - hp[i]);
                    hp[i] = team[i].hp;
                }
                return guard.isDie;
            }, 20));
            HashSet<float> blows = changes[0], taken = new HashSet<float>(changes.Skip(1).SelectMany(c => c));
            // The Swordsman's blade (20), the Archer's shot (15); the guard's blow (8), the Priest's heal.
            Assert.Contains(-20f, blows);
            Assert.Contains(-15f, blows);
            Assert.Contains(-8f, taken);
            Assert.Contains(taken, change => change > 0f);
            // The kill: a coin, experience, its hit points as score, on the HUD.
            string screen = Harness.Run("wait 0.1", "show");
            Assert.Equal(coins + 1, Data.coin);
            Assert.Equal(Globe.kEnemyExp, Data.missionData.totalExp);
            Assert.Equal(30, Run.totalScore);
            Assert.Contains("Kills0: 201", screen);
            Assert.Contains("Score1: 44", screen);
            Assert.Contains("DropCoinsLabel: 1", screen);
            // The next teams die as they come: combos on the HUD; the boss last, paying 200 a stage.
            List<int> kinds = new List<int>();
            bool combo = false;
            while (Run.killArray < Shell.clearanceArray)
            {
                guard = AnyGuard();
                kinds.AddRange(Kinds(guard));
                coins = Data.coin;
                guard.hp = 0f;
                combo |= Harness.Run("wait 0.1", "show").Contains("Combo0: ");
            }
            Assert.Equal(9, kinds.Last());
            Assert.All(kinds.Take(kinds.Count - 1), k => Assert.Equal(1, k));
            Assert.Equal(coins + 200, Data.coin);
            Assert.True(combo);
        }

        [Fact]
        public void StrayHeroesJoinWhenWalkedIntoDropsArePickedUpAndWallsHurt()
        {
            Enter(1000);
            Avatar leader = Shell.player;
            leader.hp = 1000f;
            // The Swordsman alone: a kill ahead drops a hero left at home where the monster died.
            KillAhead(6);
            Assert.Equal(1, Shell.aloneCount);
            // It is shown where it waits, on the cell ahead where the monster died.
            string screen = Harness.Run("show");
            Assert.Contains("StatePart: 1/3", screen);
            Seen stray = Avatars(screen).Single(a => !leader.name.StartsWith(a.Name));
            Assert.True(stray.X == leader.gridX && stray.Z < leader.gridZ);
            Harness.Run("wait 1");
            Assert.Equal(2, Kinds(leader).Count);
            Assert.StartsWith(stray.Name, leader.next.name);
            Assert.Equal(0, Shell.aloneCount);
            Assert.Contains("StatePart: 2/3", Harness.Run("show"));
            Assert.False(Data.missionData.isOneCharacter);
            // On its way the leader ran into the grid's edge: 30% of its most hit points.
            Assert.Equal(970f, leader.hp);
            // The next kill ahead drops an item, picked up as the leader walks over it.
            KillAhead(6);
            Assert.Equal(1, Items.itemCount);
            Assert.True(Until(() => Items.itemCount == 0, 1.5f));
        }

        /// <summary>An item of that kind lying at a place, as a monster's death leaves one.</summary>
        static void Drop(ItemBase.ItemType kind, Vector3 at)
        {
            typeof(GameItem).GetMethod("InstantiateItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Items, new object[] { kind, at });
        }

        [Fact]
        public void EachItemTakesEffectWhenTheLeaderPicksItUp()
        {
            Enter(1000);
            Avatar near = NextGuard(), far = NextGuard(), leader = Shell.player;
            Hold(leader);
            Harness.Run("wait 0.1");
            Vector3 here = leader.transform.position;
            // Coins: a big one (10) and a small one (2), added up in the coin pop-up.
            int coins = Data.coin;
            Drop(ItemBase.ItemType.kCoinBig, here);
            Drop(ItemBase.ItemType.kCoinSmall, here);
            Assert.Contains("DropCoinsLabel: 12", Harness.Run("wait 0.1", "show"));
            Assert.Equal(coins + 12, Data.coin);
            // Potion: 30% of the most hit points back.
            leader.hp = 10f;
            Drop(ItemBase.ItemType.kHp, here);
            Harness.Run("wait 0.1");
            Assert.Equal(40f, leader.hp);
            // Experience: 50 onto the chosen hero, shown over the field.
            int exp = Data.hunterData[Data.m_SelectIndex].exp;
            Drop(ItemBase.ItemType.kExp, here);
            Assert.Contains("GetExpLabel: 50", Harness.Run("wait 0.1", "show"));
            Assert.Equal(exp + 50, Data.hunterData[Data.m_SelectIndex].exp);
            // Shell: the leader takes damage at its damage ratio, for 5 seconds.
            Drop(ItemBase.ItemType.kShell, here);
            Assert.Contains("ShieldState: ShieldState", Harness.Run("wait 0.1", "show"));
            Assert.NotEqual(0, leader.flags & Avatar.Flag.kImmuneDamage);
            // Attack speed: 30% shorter attack intervals at half an attack less, for 5 seconds.
            Drop(ItemBase.ItemType.kAttackSpeed, here);
            Harness.Run("wait 0.1");
            Assert.Equal(0.7f, Run.attackInterval, 3);
            Assert.Equal(0.5f, Run.attack, 3);
            // Chest: 3 big and 5 small coins fall onto the field, one a frame.
            int items = Items.itemCount;
            Drop(ItemBase.ItemType.kChest, here);
            Harness.Run("wait 0.5");
            Assert.Equal(items + 8, Items.itemCount);
            // Magnet: for 5 seconds the items within 1.8 of the leader are drawn to it.
            Drop(ItemBase.ItemType.kCoinSmall, here + new Vector3(1.5f, 0f, 0f));
            items = Items.itemCount;
            Drop(ItemBase.ItemType.kAbsorb, here);
            Assert.Contains("MagnetState: MagnetState", Harness.Run("wait 0.1", "show"));
            Assert.True(Until(() => Items.itemCount < items, 1f));
            // (The game's clock ticks at most 0.025 s a frame of 1/30 s: 5 seconds take 6.7.)
            Harness.Run("wait 6.5");
            Assert.Equal(0, leader.flags & Avatar.Flag.kImmuneDamage);
            Assert.Equal(1f, Run.attackInterval, 3);
            Assert.Equal(1f, Run.attack, 3);
            // Ice bomb: the first three monster teams freeze for 3 seconds.
            Drop(ItemBase.ItemType.kIceBoom, here);
            Harness.Run("wait 0.1");
            Assert.All(new[] { near, far }, g => Assert.Equal(0f, g.GetComponent<Animator>().speed));
            Assert.NotNull(near.transform.Find("Frozen(Clone)"));
            Harness.Run("wait 4");
            Assert.All(new[] { near, far }, g => Assert.Equal(1f, g.GetComponent<Animator>().speed));
            // Bomb: the monsters within 1.8 of the leader are blown up.
            Put(near, leader.gridX + 4, leader.gridZ, Direction.Backward);
            Put(far, leader.gridX + 12, leader.gridZ, Direction.Backward);
            Drop(ItemBase.ItemType.kBoom, here);
            Harness.Run("wait 0.1");
            Assert.True(near.isDie);
            Assert.False(far.isDie);
            Assert.Equal(1, Run.killArray);
        }

        [Fact]
        public void TheShellAndAttackSpeedLastAsLongAsTheirOwnShopLevelsSay()
        {
            Harness.Menu(10000);
            Harness.Run("tap ShopButton", "wait 0.5", "tap Item7", "tap ShopUpgrade", "tap ShopUpgrade",
                "tap Item8", "tap ShopUpgrade", "tap ShopUpgrade", "back");
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2", "tap Button_Play");
            Assert.True(Until(() => Running, 5));
            Avatar leader = Shell.player;
            Hold(leader);
            leader.hp = 1000f;
            Harness.Run("wait 0.1");
            // Level 3 of each: 10 seconds, not the coins item's 5 (6 of game time take 8).
            Drop(ItemBase.ItemType.kShell, leader.transform.position);
            Drop(ItemBase.ItemType.kAttackSpeed, leader.transform.position);
            Harness.Run("wait 8");
            Assert.NotEqual(0, leader.flags & Avatar.Flag.kImmuneDamage);
            Assert.Equal(0.7f, Run.attackInterval, 3);
        }

        [Fact]
        public void ClearingTheKillsLeadsThroughThePickUpToTheNextSpaceWhereALockedHeroDebuts()
        {
            Enter(1000);
            int coins = Data.coin;
            Shell.player.hp = 1000f;
            Run.killArray = Shell.clearanceArray - 1;
            AnyGuard().hp = 0f;
            // The pick-up phase: the reward chest's coins fall, a magnet draws them.
            Harness.Run("wait 0.5");
            Assert.Equal(IClientShell.State.PickUp, Shell.state);
            Assert.True(Shown("PickUpEffect") && Shown("MagnetState"));
            Assert.True(Items.itemCount >= 8);
            // Victory: the settlement is saved, and the mask hides the change of stage.
            Assert.True(Until(() => Shell.state == IClientShell.State.GameVictory, 3.5f));
            Assert.True(Sence.instance.m_SenceMask.isRunning);
            Assert.Equal(1, Data.maxMissionComplete);
            Assert.Equal(2, Data.missionData.missionNums);
            Assert.Equal(Data.coin - coins, Data.missionData.totalCoin);
            Assert.Equal(Run.killGuards, Data.missionData.kills);
            Assert.True(Until(() => Running, 5));
            // Stage 2 in the next space: the team comes out of a portal on its born cell.
            Assert.Equal(Context.s_SpaceIdentity[1], Sence.instance.spaceIdentity);
            Assert.Equal(Sence.instance.space.gameObject, GameObject.Find("space" + Context.s_SpaceIdentity[1] + "(Clone)"));
            Assert.Null(GameObject.Find("space" + Context.s_SpaceIdentity[0] + "(Clone)"));
            Assert.Equal(Terrain.m_PlayerBornZ + 4, Terrain.GetGridZ(GameObject.Find("PlayerPortal").transform.position));
            Assert.Equal(Terrain.m_PlayerBornZ, Shell.player.gridZ);
            Assert.Contains("Mission0: 86", Harness.Run("show"));
            // The stage's achievement pops up.
            Assert.True(Until(() => Harness.Run("show").Contains("AchievementName: Stage 2"), 8));
            // Clearing stage 2, the locked Gunner's debut stage, unlocks it and shows the next one to come.
            Run.killArray = Shell.clearanceArray - 1;
            AnyGuard().hp = 0f;
            Assert.True(Until(() => Harness.Run("show").Contains("DebutName: Gunner"), 6));
            Assert.Contains("NextDebut: Next Hero:Knight Stage 3 to unlock", Harness.Run("show"));
            Assert.Equal(0, Data.hunterData[3].block);
            Assert.True(Data.achievementData.ContainsKey(8));
            // Continue: stage 3 with the Gunner in the team.
            // A second tap once the debut canvas has faded finds no button.
            Assert.Contains("nothing to tap: ContinueButton", Harness.Run("tap ContinueButton", "wait 1", "tap ContinueButton"));
            Assert.True(Until(() => Running, 5));
            Assert.Equal(3, Shell.currentStage);
            Assert.Equal(2, Data.maxMissionComplete);
            Assert.Equal(new[] { 1, 4 }, Kinds(Shell.player));
            Assert.Equal(new[] { 1, 4 }, Data.missionData.characterList);
        }

        [Fact]
        public void DefeatOffersARevivePricedDoublingUpTo32000OrLeavingWithTheRunsExperience()
        {
            Enter(1500);
            AnyGuard().hp = 0f;
            Harness.Run("wait 0.1");
            int exp = Data.missionData.totalExp;
            Assert.True(exp > 0);
            // The leader, nearly dead, walks into a wall: the team is gone.
            Func<float, string> fall = hp =>
            {
                Shell.player.hp = hp;
                Assert.True(Until(() => Shown("ReviveCoins"), 8));
                return Harness.Run("wait 1", "show");
            };
            string screen = fall(1f);
            Assert.Equal(IClientShell.State.GameOver, Shell.state);
            Assert.Contains("LoserStage: 1", screen);
            Assert.Contains("LoserKills: " + Run.totalKills, screen);
            Assert.Contains("LoserExp: " + exp, screen);
            Assert.Contains("LoserCoins: " + Data.missionData.totalCoin, screen);
            Assert.Contains("NewRecord: new_record", screen);
            Assert.Contains("ReviveCoins: 1000", screen);
            // A revive takes the price, doubles the next and starts the stage again from the prepare scene.
            int coins = Data.coin;
            Harness.Run("tap ReviveButton", "wait 0.2");
            Assert.Equal("PrepareSence", Application.loadedLevelName);
            Assert.Equal(coins - 1000, Data.coin);
            Assert.Equal(2000, Data.missionData.reviveCoin);
            Assert.Equal(1, Data.missionData.missionNums);
            Harness.Run("tap Button_Play");
            Assert.True(Until(() => Running, 5));
            Data.missionData.reviveCoin = 20000;
            Data.coin = 20500;
            Assert.Contains("ReviveCoins: 20000", fall(0f));
            Harness.Run("tap ReviveButton", "wait 0.2", "tap Button_Play");
            Assert.Equal(32000, Data.missionData.reviveCoin);
            Assert.True(Until(() => Running, 5));
            Assert.Contains("ReviveCoins: 32000", fall(0f));
            // Short of coins, the revive opens the store asking for the difference.
            StoreCanvas store = GameObject.Find(Globe.s_StorePage).GetComponent<StoreCanvas>();
            Harness.Run("tap ReviveButton", "wait 0.5");
            Assert.True(store.isShow);
            Assert.Equal(32000 - 500, (int)typeof(StoreCanvas).GetField("m_nMinBuyCoins", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(store));
            Assert.Equal("SnakeSence", Application.loadedLevelName);
            // Leaving: back to the menu, where the character page counts the run's experience into the hero.
            Harness.Run("tap StoreClose", "wait 0.5", "tap LoserExit", "wait 0.2");
            Assert.Equal("MainSence", Application.loadedLevelName);
            Harness.Run("wait 1", "tap Hero0", "wait 3");
            Assert.Equal(exp, Data.hunterData[0].exp);
            Assert.Equal(0, Data.missionData.totalExp);
        }

        [Fact]
        public void PauseStopsTheGameUntilResumedAndLeavingSavesTheKills()
        {
            string folder = Harness.Menu(1000);
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2", "tap Button_Play");
            Assert.True(Until(() => Running, 5));
            AnyGuard().hp = 0f;
            Harness.Run("wait 0.1");
            int kills = Run.killGuards;
            Assert.True(kills > 0);
            string paused = Harness.Run("tap ReturnButton", "wait 0.5", "show");
            Assert.Contains("Paused: paused", paused);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(Avatars(paused).Select(a => a.Z), Avatars(Harness.Run("wait 1", "show")).Select(a => a.Z));
            Harness.Run("tap PauseBack", "wait 0.5");
            Assert.False(Shown("Paused"));
            Assert.NotEqual(Avatars(paused).Select(a => a.Z), Avatars(Harness.Run("show")).Select(a => a.Z));
            // The app going to the background pauses too.
            EnginePlayer.Broadcast("OnApplicationPause");
            Assert.Contains("Paused: paused", Harness.Run("wait 0.5", "show"));
            Assert.Equal(0f, Time.timeScale);
            Harness.Run("tap PauseExit", "wait 0.5");
            Assert.Equal("MainSence", Application.loadedLevelName);
            Assert.Equal(1f, Time.timeScale);
            Harness.Start(folder);
            Assert.Equal(kills, Data.hunterData[0].killed);
        }

        // ---- The rules the jobs rest on

        [Fact]
        public void TheGridLooksUpCellsKeepsToItsEdgesAndFindsFreeBornPoints()
        {
            Enter(1000);
            Avatar guard = NextGuard(), leader = Shell.player;
            Hold(leader);
            ChunkTerrain t = Terrain;
            int w = t.m_GridX, h = t.m_GridZ, x = leader.gridX, z = leader.gridZ;
            // A point is in the cell whose centre is nearest; beyond the edges there is no cell.
            Vector3 centre = t.GetGrid(10, 20).position;
            Assert.Equal(10, t.GetGridX(centre + new Vector3(0.09f, 0f, 0f)));
            Assert.Equal(11, t.GetGridX(centre + new Vector3(0.11f, 0f, 0f)));
            Assert.Equal(19, t.GetGridZ(centre - new Vector3(0f, 0f, 0.11f)));
            Assert.Equal(-1, t.GetGridX(t.GetGrid(0, 0).position - new Vector3(0.2f, 0f, 0f)));
            Assert.NotNull(t.GetGrid(w - 1, h - 1));
            Assert.All(new[] { t.GetGrid(-1, 0), t.GetGrid(w, 0), t.GetGrid(0, h) }, Assert.Null);
            Assert.True(t.GetGrid(t.m_Obstacles[0] % w, t.m_Obstacles[0] / w).obstacle);
            Assert.False(t.GetGrid(x, z).obstacle);
            // A footprint (a column to each side, two rows on) is cut off at the corner.
            List<ChunkTerrain.Grid> cells = null;
            t.GetGrids(ref cells, 0, h - 1, 1, 1, 0, 2);
            Assert.Equal(2, cells.Count);
            // A range takes its first column and row and leaves the last out; an avatar counts once
            // a call though its footprint covers nine cells; guards and heroes are kept apart.
            List<Avatar> found = new List<Avatar>();
            t.GetPlayerAvatar(ref found, x - 5, x + 6, z - 5, z + 6);
            t.GetPlayerAvatar(ref found, x + 1, x + 4, z + 2, z + 5);
            Assert.Equal(new[] { leader, leader }, found);
            found.Clear();
            t.GetPlayerAvatar(ref found, x - 4, x - 1, z - 3, z);
            t.GetGuardAvatar(ref found, x - 1, x + 2, z, z + 3);
            Assert.Empty(found);
            // The team is born on its cell while it is free, else on the nearest free one.
            Vector3 born = Vector3.zero;
            Assert.True(t.PlayerBornPoint(ref born));
            Assert.Equal(t.GetGrid(t.m_PlayerBornX, t.m_PlayerBornZ).position, born);
            Put(guard, t.m_PlayerBornX, t.m_PlayerBornZ, Direction.Backward);
            Assert.True(t.PlayerBornPoint(ref born));
            Assert.Equal(4, Math.Max(Math.Abs(t.GetGridX(born) - t.m_PlayerBornX), Math.Abs(t.GetGridZ(born) - t.m_PlayerBornZ)));
            // Monsters are born on a listed cell far enough from the team; stray heroes away from it too.
            t.m_GuardBornGrids = new[] { x + 4 + z * w };
            Assert.False(t.GuardBornPoint(ref born));
            t.m_GuardBornGrids = new[] { x + 4 + z * w, x + 30 + z * w };
            Assert.True(t.GuardBornPoint(ref born));
            Assert.Equal(t.GetGrid(x + 30, z).position, born);
            Vector3 stray = t.CharacterBornPoint();
            Assert.True(Math.Abs(t.GetGridX(stray) - x) > t.m_BornDistance || Math.Abs(t.GetGridZ(stray) - z) > t.m_BornDistance);
        }

        [Fact]
        public void ThreeDirectionSeesTheOtherSideAheadAndAbreastWithinItsReach()
        {
            Enter(1000);
            Avatar guard = NextGuard(), leader = Shell.player;
            Hold(leader);
            guard.OnExitSpace();
            // The Swordsman's search (AvatarAttributes columns 1 and 5) reaches 6 cells.
            BaseDetection eyes = BaseDetection.Create((BaseDetection.Type)Globe.g_AvatarAttributes[1][1], leader, Globe.g_AvatarAttributes[1][5], 0);
            int x = leader.gridX, z = leader.gridZ;
            Func<int, int, bool> sees = (dx, dz) =>
            {
                ChunkTerrain.Grid cell = Terrain.GetGrid(x + dx, z + dz);
                List<Avatar> found = new List<Avatar>();
                cell.AddGuard(guard);
                eyes.Scan(ref found, true);
                cell.RemoveGuard(guard);
                return found.Contains(guard);
            };
            // Facing Forward (toward lower z): straight ahead, and abreast to either side.
            Assert.Equal(Direction.Forward, leader.direction);
            Assert.True(sees(0, -6) && sees(-6, 0) && sees(5, 0));
            Assert.False(sees(0, -7) || sees(-7, 0) || sees(7, 0));
            Assert.False(sees(0, 1) || sees(1, -1));
            // A hero looks for monsters; looking for its own side (as a healer does) it finds heroes.
            List<Avatar> heroes = new List<Avatar>();
            eyes.Scan(ref heroes, false);
            Assert.Equal(new[] { leader }, heroes.Distinct());
        }

        static void Shoot(int type, Vector3 at, float attack, bool byPlayer)
        {
            SnakeSence.AttackSystem.Data data = new SnakeSence.AttackSystem.Data();
            data.attack = attack;
            Sence.GetSenceObject(Context.kBulletMark, 0).GetComponent<Bullet>().Create(Context.kBulletMark, at, at, 0f, type, 1, data, byPlayer);
            Game.Frames(1);
        }

        [Fact]
        public void AttacksHitOneShareOrHitAllAndDefenceLessensWhatTheTeamTakes()
        {
            Enter(3000, "tap Button_Def");
            Avatar leader = Shell.player;
            Hold(leader);
            Avatar a = NextGuard(), b = NextGuard();
            int x = leader.gridX + 10, z = leader.gridZ;
            Put(a, x, z, Direction.Backward);
            Put(b, x + 1, z, Direction.Backward);
            Vector3 at = Terrain.GetGrid(x, z).position;
            a.hp = b.hp = 100f;
            Shoot(Context.AttackType.kSingle, at, 40f, true);
            Assert.Equal(new[] { 60f, 100f }, new[] { a.hp, b.hp }.OrderBy(v => v));
            a.hp = b.hp = 100f;
            Shoot(Context.AttackType.kShared, at, 40f, true);
            Assert.Equal(new[] { 80f, 80f }, new[] { a.hp, b.hp });
            a.hp = b.hp = 100f;
            Shoot(Context.AttackType.kGroup, at, 40f, true);
            Assert.Equal(new[] { 60f, 60f }, new[] { a.hp, b.hp });
            // Monsters' shots hit the team: the bought defence (level 3 at 5%) takes 15% off, and
            // the leader is spared for 3 seconds after a hit.
            Assert.Equal(0.85f, Run.defense, 3);
            leader.hp = 100f;
            Shoot(Context.AttackType.kSingle, leader.transform.position, 40f, false);
            Assert.Equal(66f, leader.hp, 3);
            Shoot(Context.AttackType.kSingle, leader.transform.position, 40f, false);
            Assert.Equal(66f, leader.hp, 3);
            // Under the shell it takes its damage ratio (50%) instead.
            Harness.Run("wait 4.1");
            leader.ActiveImmuneDamage(5f);
            Shoot(Context.AttackType.kSingle, leader.transform.position, 40f, false);
            Assert.Equal(46f, leader.hp, 3);
        }

        [Fact]
        public void SameColouredHeroesInARowRaiseTheirBuffAndABoughtBuffStandsAtTheTop()
        {
            Harness.Menu(1000);
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2", "tap Button_Hp");
            // The Knight, red like the Swordsman, walks second.
            Data.missionData.characterList.Add(5);
            Harness.Run("tap Button_Play");
            Assert.True(Until(() => Running, 5));
            Harness.Run("wait 1");
            Avatar leader = Shell.player, knight = leader.next;
            Hold(leader);
            // Two reds in a row: attack level 1 (the aura's 5% a level); green bought: level 3.
            Assert.Equal(new[] { 1, 0, 0, 3 }, new[] { Run.red, Run.yellow, Run.blue, Run.green });
            Assert.Equal(1.05f, Run.attack, 3);
            string screen = Harness.Run("show");
            Assert.Contains("BuffLevel_Attack: buff_Attack", screen);
            Assert.Contains("Attack_Lv1: pip", screen);
            Assert.DoesNotContain("Attack_Lv2: pip", screen);
            Assert.Contains("Cure_Max: max", screen);
            Assert.DoesNotContain("BuffLevel_AttackSpeed", screen);
            // The green buff heals 15% of each hero's most hit points every 5 seconds.
            leader.hp = 50f;
            Assert.True(Until(() => leader.hp > 50f, 7f));
            Assert.Equal(65f, leader.hp, 3);
            // The Knight falls: the row is broken and the red buff is gone.
            knight.hp = 0f;
            Harness.Run("wait 0.1");
            Assert.Equal(0, Run.red);
            Assert.Equal(1f, Run.attack, 3);
            Assert.False(Shown("BuffLevel_Attack"));
        }

        [Fact]
        public void ComboKillsPayACoinMoreEachTenUpToFiveAndTheComboEndsWhenItsPopUpFades()
        {
            Enter(1000);
            Avatar guard = NextGuard();
            int exp = Data.missionData.totalExp, score = Run.totalScore;
            List<int> paid = new List<int>();
            for (int i = 0; i < 45; ++i)
            {
                int coins = Data.coin;
                Shell.EnemyDeath(guard);
                paid.Add(Data.coin - coins);
            }
            Assert.Equal(Enumerable.Range(1, 45).Select(c => Math.Min(c / 10 + 1, 5)), paid);
            Assert.Equal(exp + 45 * Globe.kEnemyExp, Data.missionData.totalExp);
            Assert.Equal(score + 45 * (int)guard.maxHp, Run.totalScore);
            // The HUD shows the combo less one (44) and the coins it brought.
            string screen = Harness.Run("wait 0.1", "show");
            Assert.Contains("DropCoinsLabel: " + paid.Sum(), screen);
            Assert.Contains("Combo0: 22", screen);
            Assert.Contains("Combo1: 22", screen);
            Assert.True(new[] { 1, 3, 4 }.All(Data.achievementData.ContainsKey));
            // Three seconds without a kill: the pop-up fades and the next kill starts a new combo.
            Assert.True(Until(() => Run.comboKill == 0, 4f));
            Assert.False(Shown("Combo0"));
            Shell.EnemyDeath(guard);
            Assert.Equal(1, Run.comboKill);
            Assert.Equal(45, Run.maxCombo);
            Assert.Equal(1, Run.dropCoins);
        }

        /// <summary>A guard's row (type 2): columns 14 first stage, 15 end stage, 22 space, 23 times in all, 24 most at once.</summary>
        static KeyValuePair<int, int[]> Monster(int id, int first, int end, int space, int total, int alive, int type = 2)
        {
            return new KeyValuePair<int, int[]>(id, new[] { type, 1, 30, 8, 1500, 2, 0, 15, 4, 0, 100, 0, 0, 0, first, end, 0, 0, 1, 0, 2, 0, space, total, alive });
        }

        /// <summary>
        /// Into stage 1 with these MonsterAttributes rows, set before the stage reads its tables (the
        /// file's rows of those ids give way), ten kills to clear, two teams at once, quick spawns.
        /// </summary>
        static void EnterWithMonsters(params KeyValuePair<int, int[]>[] rows)
        {
            Harness.Menu(1000);
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2");
            foreach (KeyValuePair<int, int[]> row in rows) Context.g_MonsterAttributes[row.Key] = row.Value;
            Context.g_CheckpointData[1] = new[] { 1, 0, 10, 30, 2, 3, 600, 0, 300, 5, 2, 100, 10, 2, 30, 10, 0 };
            Harness.Run("tap Button_Play");
            Assert.True(Until(() => Running, 5));
            Hold(Shell.player);
        }

        /// <summary>Kills each team as it comes until the stage is cleared; the kinds in each.</summary>
        static List<List<int>> KillAll()
        {
            List<List<int>> teams = new List<List<int>>();
            while (Run.killArray < Shell.clearanceArray)
            {
                Avatar guard = AnyGuard();
                teams.Add(Kinds(guard));
                guard.hp = 0f;
                Harness.Run("wait 0.1");
            }
            return teams;
        }

        [Fact]
        public void MonstersAreDrawnFromTheRowsOfTheStageAndSpaceWithinTheirCountAndCap()
        {
            // 1 every stage, one alive at most; 5 ended by stage 1; 6 of another space; 7 (an elite,
            // never a follower) for stage 1 only, twice in all; the file's 2, 3 and 4 start at stages 2 and 3; 9 is the boss.
            EnterWithMonsters(Monster(1, -1, -1, 0, 0, 1), Monster(5, -1, 1, 0, 0, 0), Monster(6, -1, -1, 4, 0, 0), Monster(7, 1, 2, 0, 2, 0, 3));
            List<List<int>> teams = KillAll();
            Assert.Equal(new[] { 1, 7, 9 }, teams.SelectMany(t => t).Distinct().OrderBy(k => k));
            Assert.Equal(new[] { 9 }, teams.Last());
            Assert.All(teams, t => Assert.True(t.Count(k => k == 1) <= 1));
            Assert.Equal(2, teams.SelectMany(t => t).Count(k => k == 7));
            // Again, a lone 1 kept alive: while it lives no other 1 comes, 7 still only twice,
            // and once it dies its kind comes again.
            EnterWithMonsters(Monster(1, -1, -1, 0, 0, 1), Monster(7, -1, -1, 0, 2, 0, 3));
            Avatar kept = null;
            teams.Clear();
            for (int i = 0; i < 40; ++i)
            {
                Harness.Run("wait 0.25");
                Assert.True(Shell.guardAvatars.Where(g => g.hp > 0f).Sum(g => Kinds(g).Count(k => k == 1)) <= 1);
                foreach (Avatar team in Shell.guardAvatars.Where(g => g != kept && g.hp > 0f).ToList())
                {
                    if (kept == null && Kinds(team).SequenceEqual(new[] { 1 }))
                    {
                        kept = team;
                        continue;
                    }
                    teams.Add(Kinds(team));
                    team.hp = 0f;
                }
            }
            Assert.NotNull(kept);
            Assert.Equal(2, teams.SelectMany(t => t).Count(k => k == 7));
            kept.hp = 0f;
            Assert.True(Until(() => Shell.guardAvatars.Any(g => g.identity == 1 && g.hp > 0f), 5));
        }

        [Fact]
        public void AFollowerKindWithoutItsPrefabIsSkippedAndMonstersKeepComing()
        {
            // 7 (an elite, never a follower) leads; 1, the only follower kind, has no prefab (model 99).
            KeyValuePair<int, int[]> broken = Monster(1, -1, -1, 0, 0, 0);
            broken.Value[9] = 99;
            EnterWithMonsters(broken, Monster(7, -1, -1, 0, 0, 0, 3));
            List<List<int>> teams = KillAll();
            Assert.Equal(new[] { 9 }, teams.Last());
            Assert.All(teams.Take(teams.Count - 1), t => Assert.Equal(new[] { 7 }, t));
        }

        [Fact]
        public void ANewRecordKeepsTheBestStageAndScoreThatTheRunDidNotBeat()
        {
            Harness.Menu(3000);
            // Stage 2 cleared before: the best stage so far is 3.
            Data.maxMissionComplete = 2;
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2", "tap Button_Play");
            Assert.True(Until(() => Running, 5));
            Func<string> fall = () =>
            {
                Shell.player.hp = 0f;
                Assert.True(Until(() => Shown("ReviveCoins"), 8));
                return Harness.Run("wait 1", "show");
            };
            // A kill, then the fall at stage 1: a new best score, not a new best stage.
            AnyGuard().hp = 0f;
            Harness.Run("wait 0.1");
            Assert.Contains("NewRecord: new_record", fall());
            // Revived into stage 2 with no more score: neither record is beaten.
            Harness.Run("tap ReviveButton", "wait 0.2", "tap Button_Mission", "tap Button_Play");
            Assert.True(Until(() => Running, 5));
            Assert.Equal(2, Shell.currentStage);
            Assert.DoesNotContain("NewRecord", fall());
        }

        [Fact]
        public void ALeaderRunningIntoItsOwnLineCutsTheStruckHeroLooseThoughItWearsNoAura()
        {
            Harness.Menu(3000);
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2", "tap Button_AddHunter", "tap Button_AddHunter");
            // The Knight and the Gunner walk last; the Gunner's row has no colour, so no aura.
            Data.missionData.characterList.AddRange(new[] { 5, 4 });
            Globe.g_AvatarAttributes[4][11] = 0;
            Harness.Run("tap Button_Play");
            Assert.True(Until(() => Running, 5));
            Avatar gunner = Chain(Shell.player).Last();
            // A tight turn back: the leader crosses the column that its tail still walks.
            Harness.Run("wait 2.5", "swipe right", "wait 0.3", "swipe up", "wait 0.3", "swipe left", "wait 0.6");
            Assert.Equal(new[] { 1, 2, 3, 5 }, Kinds(Shell.player));
            Assert.Equal(1, Shell.aloneCount);
            Assert.NotNull(gunner.transform.Find("xuanyun(Clone)"));
            // Its stun ends: it waits to be picked up again.
            Hold(Shell.player);
            Harness.Run("wait 7");
            Assert.Null(gunner.transform.Find("xuanyun(Clone)"));
            Assert.NotNull(gunner.transform.Find("HeroTips(Clone)"));
        }
    }
}
