/*
 * Tests the daily sign-in panel, whose state PlayerPrefs keeps under SignInData as the last date,
 * whether it was claimed and the streak. WithRecord seeds that record before start. Done lists the
 * day children whose done mark is active, and Run's output shows whether a button still accepts
 * clicks. Rewards follow the streak day reached by the claim: 10, 20, 30, 50, 70, and then 100
 * from the fifth day on.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DigitalColoring.Tests
{
    public class SignInTests
    {
        const string Panel = Game.Selection + "/panel_SignIn";

        /// <summary>
        /// DateTime and bool are written with their default ToString, for example "…,True,3".
        /// </summary>
        static Game WithRecord(int daysAgo, bool signed, int streak) => new Game(prepare: _ =>
            PlayerPrefs.SetString("SignInData", DateTime.Now.AddDays(-daysAgo) + "," + signed + "," + streak));

        static string Done(Game game) => string.Join(",", game.Find(Panel + "/content").transform.Cast<Transform>()
            .Where(d => d.Find("done").gameObject.activeSelf).Select(d => d.name));

        [Fact]
        public void TheFirstStartShowsThePanelAndReceiveGivesTenDiamondsOnce()
        {
            using var game = new Game();
            Assert.True(game.Active(Panel));
            Assert.Equal("(已签到0/5天)", game.Text(Panel + "/text_signInDays"));
            Assert.Equal("", Done(game));

            // The first claim prints nothing. Repeat clicks report both buttons as not clickable,
            // so a single claim disables Receive and DoubleReceipt together.
            Assert.Equal("", game.Run("click " + Panel + "/btn_Receive"));
            Assert.Equal("not clickable: btn_Receive\nnot clickable: btn_DoubleReceipt\n",
                game.Run("click " + Panel + "/btn_Receive", "click " + Panel + "/btn_DoubleReceipt").Replace("\r", ""));
            Assert.Equal(10, GlobalControl.Instance.GetNumberOfDiamonds());
            Assert.Equal("10", game.Text(Game.Selection + "/tapBar_top/diamond"));
            Assert.Equal("(已签到1/5天)", game.Text(Panel + "/text_signInDays"));
            Assert.Equal("day1", Done(game));
            Assert.Contains("event Sign sign_first", Umeng.Analytics.Calls);
            game.NoErrors();
        }

        [Theory]
        [InlineData(1, 1, "(已签到1/5天)", "day1", 20, "(已签到2/5天)", "day2")]
        [InlineData(1, 2, "(已签到2/5天)", "day2", 30, "(已签到3/5天)", "day3")]
        [InlineData(1, 3, "(已签到3/5天)", "day3", 50, "(已签到4/5天)", "day4")]
        [InlineData(1, 4, "(已签到4/5天)", "day4", 70, "(已签到5/5天)", "day5")]
        [InlineData(1, 5, "(已签到5/5天)", "day5", 100, "(已签到5/5天)", "day5")]
        [InlineData(1, 9, "(已签到5/5天)", "day5", 100, "(已签到5/5天)", "day5")]
        [InlineData(3, 4, "(已签到0/5天)", "", 10, "(已签到1/5天)", "day1")]
        public void AnUnclaimedDayShowsTheStreakAndPaysByTheNextStreakDay(int daysAgo, int streak, string shown, string shownDone, int diamonds, string after, string afterDone)
        {
            // For example, yesterday with streak 2 shows 2/5 and day2, and Receive pays 30 and
            // moves to 3/5. A streak above 5 shows 5/5 and pays 100. A three-day gap resets to 0/5
            // and pays 10.
            using var game = WithRecord(daysAgo, true, streak);
            Assert.True(game.Active(Panel));
            Assert.Equal(shown, game.Text(Panel + "/text_signInDays"));
            Assert.Equal(shownDone, Done(game));
            game.Run("click " + Panel + "/btn_Receive");
            Assert.Equal(diamonds, GlobalControl.Instance.GetNumberOfDiamonds());
            Assert.Equal(after, game.Text(Panel + "/text_signInDays"));
            Assert.Equal(afterDone, Done(game));
            game.NoErrors();
        }

        [Fact]
        public void AClaimedDayKeepsThePanelShutAndTheSignInButtonShowsItWithoutClaims()
        {
            using var game = WithRecord(0, true, 2);
            // A record claimed today keeps the panel shut at start. The history tab's sign-in
            // button then shows it with both buttons disabled.
            Assert.False(game.Active(Panel));
            game.Run("click " + Game.Selection + "/tapBar_bottom/btn_HistoricalAlbum", "frames 2",
                "click " + Game.Selection + "/panel_Historical/tapBar/btn_signIn");
            Assert.True(game.Active(Panel));
            Assert.Equal("(已签到2/5天)", game.Text(Panel + "/text_signInDays"));
            Assert.Equal("day2", Done(game));
            Assert.False(game.Get<Button>(Panel + "/btn_Receive").interactable);
            Assert.False(game.Get<Button>(Panel + "/btn_DoubleReceipt").interactable);
            Assert.Equal(0, GlobalControl.Instance.GetNumberOfDiamonds());
            game.NoErrors();
        }

        [Fact]
        public void DoubleAsksForAVideoAndAWatchedOneGivesTwiceTheDaysDiamonds()
        {
            using var game = WithRecord(1, true, 3);
            // With no reward video ready, Double shows the failure tip, pays nothing and leaves
            // Receive enabled.
            game.Run("click " + Panel + "/btn_DoubleReceipt");
            Assert.True(game.Active("Canvas/TipsPanel/node_rewardVideoFailsToLoad_normal"));
            Assert.Equal(0, GlobalControl.Instance.GetNumberOfDiamonds());
            game.Run("click Canvas/TipsPanel/node_rewardVideoFailsToLoad_normal/btn_close");
            Assert.False(game.Active("Canvas/TipsPanel"));
            Assert.True(game.Get<Button>(Panel + "/btn_Receive").interactable);

            AdsManager.MakeRewardVideoReadyForTest();
            game.Run("click " + Panel + "/btn_DoubleReceipt");
            // With streak 3, the claim reaches day 4, worth 50, and Double pays twice that: 100.
            Assert.Equal(100, GlobalControl.Instance.GetNumberOfDiamonds());
            Assert.Equal("100", game.Text(Game.Selection + "/tapBar_top/diamond"));
            Assert.Equal("(已签到4/5天)", game.Text(Panel + "/text_signInDays"));
            Assert.Contains("event Sign sign_double", Umeng.Analytics.Calls);
            Assert.False(game.Get<Button>(Panel + "/btn_Receive").interactable);
            game.NoErrors();
        }
    }
}
