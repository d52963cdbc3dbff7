using SnakeSence;
using UnityEngine;
using Xunit;
using Sence = SnakeSence.MainSence;

namespace Tests
{
    public class TutorialTests
    {
        static Avatar Leader { get { return Sence.instance.clientShell.player; } }

        /// <summary>A first start, from the start screen into the tutorial's introduction.</summary>
        static string Begin()
        {
            string folder = Harness.Start();
            Harness.Run("tap Cover", "wait 2");
            Assert.Equal("TutorialSence", Application.loadedLevelName);
            return folder;
        }

        [Fact]
        public void TheTutorialPlaysToTheMenuOnceAndForAll()
        {
            string folder = Begin();
            Harness.Run("tap IntroductionButton", "wait 2", "tap SenceIntroductionButton", "wait 3", "swipe right", "wait 3",
                "swipe down", "wait 3", "tap AttackTipsButton", "wait 4", "tap AttackEnhancementButton", "wait 4");
            // "Good job!" comes first on its own; the end board only after its button.
            string goodJob = Harness.Run("show");
            Assert.Contains("GoodJobText: Good job!", goodJob);
            Assert.DoesNotContain("EndTutorialText", goodJob);
            string end = Harness.Run("tap GoodJobButton", "wait 1", "show");
            Assert.DoesNotContain("GoodJobText", end);
            Assert.Contains("EndTutorialText: The tutorial is over.", end);
            // Both stray heroes were picked up: the one on the way and the monster's drop.
            Assert.Contains("character2:", end);
            Assert.Contains("character1:", end);
            Assert.DoesNotContain("Monster", end);
            Assert.False(PlayerData.instance.completeTutorial);

            Harness.Run("tap EndTutorialButton", "wait 1");
            Assert.Equal("MainSence", Application.loadedLevelName);
            Harness.Start(folder);
            Assert.True(PlayerData.instance.completeTutorial);
            Harness.Run("tap Cover", "wait 1");
            Assert.Contains("PlayButton", Harness.Run("show"));
        }

        [Fact]
        public void ADialogStepPassesOnlyThroughItsButton()
        {
            Begin();
            int z = Leader.gridZ;
            Assert.Contains("nothing to tap", Harness.Run("tap SenceIntroductionButton", "tap EndTutorialButton"));
            Assert.Contains("IntroductionButton", Harness.Run("wait 5", "show"));
            Assert.Equal(z, Leader.gridZ);

            Harness.Run("tap IntroductionButton", "wait 3");
            Assert.Contains("SenceIntroductionButton", Harness.Run("show"));
            z = Leader.gridZ;
            Harness.Run("wait 5");
            Assert.Equal(z, Leader.gridZ);
        }

        [Fact]
        public void AMovementStepWaitsForItsWalkAndItsSwipe()
        {
            Begin();
            Harness.Run("tap IntroductionButton", "wait 2", "tap SenceIntroductionButton", "wait 0.5");
            // A swipe before its prompt is not read; at the prompt the team stands until the swipe.
            Assert.DoesNotContain("SwipeRightText", Harness.Run("swipe right", "show"));
            int x = Leader.gridX;
            Assert.Contains("SwipeRightText: Swipe right", Harness.Run("wait 5", "show"));
            Assert.Equal(x, Leader.gridX);
            Harness.Run("swipe down", "swipe left", "wait 1");
            Assert.Equal(x, Leader.gridX);

            // Swiped right: the prompt to swipe down comes only after 20 columns, whatever the swipes.
            Harness.Run("swipe right", "wait 1", "swipe down", "wait 0.5");
            Assert.True(Leader.gridX - x < 20);
            Assert.DoesNotContain("SwipeDownText", Harness.Run("show"));
            Harness.Run("wait 2");
            Assert.True(Leader.gridX - x >= 20);
            Assert.Contains("SwipeDownText: Swipe down", Harness.Run("show"));
        }
    }
}
