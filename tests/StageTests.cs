using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Common;
using SnakeSence;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Sence = SnakeSence.MainSence;
using Host;

namespace Tests
{
    public class StageTests
    {
        readonly ITestOutputHelper output;
        public StageTests(ITestOutputHelper o) { output = o; }
        static IClientShell Shell { get { return Sence.instance.clientShell; } }
        static ChunkTerrain Terrain { get { return Sence.instance.space.m_TerrainChunk; } }
        static bool Until(Func<bool> c, float s) { for (int i = 0; i < s / Game.kStep; ++i) { if (c()) return true; Game.Frames(1);} return c(); }
        static List<Avatar> Team() { var l = new List<Avatar>(); for (Avatar a = Shell.player; a != null; a = a.next) l.Add(a); return l; }

        [Fact]
        public void Explore()
        {
            StringWriter err = new StringWriter();
            Console.SetError(err);
            Harness.Menu(1000);
            Harness.Run("tap Hero0", "tap PlayButton", "wait 0.2", "tap Button_AddHunter", "tap Button_AddHunter", "tap Button_Play");
            Until(() => Sence.instance != null && Sence.instance.clientShell != null && Shell.state == IClientShell.State.Running, 5);
            for (int i = 0; i < 6; ++i) { output.WriteLine(Time.time + " " + Harness.Run("show").Split('\n').Where(l => l.Contains("character")).Aggregate("", (a, b) => a + "|" + b)); Harness.Run("wait 0.2"); }
            Shell.player.StartupDebuff(Context.Debuff.Bundle, 60);
            Harness.Run("wait 0.5");
            output.WriteLine(Harness.Run("show"));
            Assert.True(Until(() => Shell.guardAvatars.Count > 0, 10));
            Avatar g = Shell.guardAvatars[0];
            output.WriteLine("guard " + g.identity + " state " + g.state + " frames " + Time.time);
            Avatar p = Shell.player;
            g.OnExitSpace(); g.terrain = Terrain; g.OnEnterSpace(Terrain.GetGrid(p.gridX, p.gridZ - 3).position);
            g.state = Avatar.State.EnterSence; g.SetDirection(Globe.Direction.Backward); g.StartupDebuff(Context.Debuff.Bundle, 60);
            g.hp = 200;
            output.WriteLine(Time.time + " " + Harness.Run("show"));
            float last = g.hp; var team = Team(); var hps = team.Select(a => a.hp).ToArray();
            for (int i = 0; i < 400 && !g.isDie; ++i) {
                Game.Frames(1);
                if (g.hp != last) { output.WriteLine(Time.time + " guard " + last + " -> " + g.hp); last = g.hp; }
                for (int k = 0; k < team.Count; ++k) if (team[k].hp != hps[k]) { output.WriteLine(Time.time + " " + team[k].name + " " + hps[k] + " -> " + team[k].hp); hps[k] = team[k].hp; }
            }
            Harness.Run("wait 0.2");
            output.WriteLine(Harness.Run("show"));
            for (int r = 0; r < 4; ++r) {
              Assert.True(Until(() => Shell.guardAvatars.Count > 0, 10));
              var g2 = Shell.guardAvatars[0]; Vector3 at = g2.transform.position; g2.hp = 0; Game.Frames(2);
              output.WriteLine(Time.time + " kill " + g2.identity + " at " + Terrain.GetGridX(at) + "," + Terrain.GetGridZ(at) + " combo " + Sence.instance.senceData.comboKill + " coin " + PlayerData.instance.coin + " alone " + Shell.aloneCount + " items " + GameObject.Find("EffectPool").GetComponent<ItemSystem.GameItem>().itemCount);
              output.WriteLine(Harness.Run("show"));
            }
            output.WriteLine("coin " + PlayerData.instance.coin + " exp " + PlayerData.instance.missionData.totalExp + " kills " + Sence.instance.senceData.killGuards + " alone " + Shell.aloneCount + " items " + GameObject.Find("EffectPool").GetComponent<ItemSystem.GameItem>().itemCount);
            output.WriteLine(err.ToString());
        }
    }
}
