/*
 * Tests reward flows on the selection screen. These cover the top-bar dialogs that grant diamonds
 * or hints for a watched video, the daily watch cap and its reset, the daily hint top-up, buying a
 * theme with diamonds, and locking and unlocking a picture. State is seeded in PlayerPrefs before
 * the game starts. AdsManager.MakeRewardVideoReadyForTest switches the reward video from
 * unavailable to ready, and "call" commands invoke TipsPanel or popup methods directly to simulate
 * load events. Assertions read UI text and activity, GlobalControl's unlock lists and the ad and
 * analytics call logs.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DigitalColoring.Tests
{
    public class RewardTests
    {
        const string Tips = "Canvas/TipsPanel";
        /// <summary>
        /// Dialog shown for a locked picture while no reward video is ready.
        /// </summary>
        const string Unlock = Tips + "/node_rewardVideoFailsToLoad_unlockTextureItem";
        // The first tile of the Garden album: garden_01, the locked one.
        const string Tile = Game.Selection + "/panel_Normal/scroll_AlbumParent/Viewport/Content/scroll_Children(Clone)/Viewport/Content/item_Texture(Clone)";

        /// <summary>
        /// Sets the first launch two days back, so the game is past its first day and locked
        /// pictures show as locked; unlocked optionally seeds the comma-separated unlocked list.
        /// </summary>
        static Game AfterTheFirstDay(string unlocked = null) => new Game(prepare: _ =>
        {
            PlayerPrefs.SetString("ApplicationFirstLaunchDate", DateTime.Now.AddDays(-2).ToString());
            if (unlocked != null) PlayerPrefs.SetString("UnlockedImages", unlocked);
        });

        /// <summary>
        /// A watch adds 20 diamonds (the theme test confirms it: 10 + 20 − 30 = 0) or one hint (the
        /// daily 3 becomes 4), and raises the day's watch count by one.
        /// </summary>
        [Theory]
        [InlineData("diamond", "node_addDiamonds", "0/5", "20", "1/5")]
        [InlineData("promptProps", "node_addProps", "0/10", "4", "1/10")]
        public void TheTopBarButtonOpensItsDialogAndAWatchedVideoGivesItsReward(string bar, string node, string count, string reward, string countAfter)
        {
            using var game = new Game();
            game.Run("click " + Game.Selection + "/tapBar_top/" + bar);
            Assert.Contains(count, game.Text(Tips + "/" + node + "/text_description"));
            game.Run("click " + Tips + "/" + node + "/btn_watch");
            // With no video ready, Watch shows the generic failure notice over the dialog; closing
            // the notice returns to the dialog.
            Assert.True(game.Active(Tips + "/node_rewardVideoFailsToLoad_normal"));
            game.Run("click " + Tips + "/node_rewardVideoFailsToLoad_normal/btn_close");
            Assert.False(game.Active(Tips + "/node_rewardVideoFailsToLoad_normal"));
            Assert.True(game.Active(Tips + "/" + node));

            AdsManager.MakeRewardVideoReadyForTest();
            // Clicking the bar again reopens the dialog so its refreshed count can be read.
            game.Run("click " + Tips + "/" + node + "/btn_watch", "click " + Game.Selection + "/tapBar_top/" + bar);
            Assert.Equal(reward, game.Text(Game.Selection + "/tapBar_top/" + bar));
            Assert.Contains(countAfter, game.Text(Tips + "/" + node + "/text_description"));
            Assert.Contains("reward video show", AdsManager.Calls);
            // "call" runs Close on TipsPanel directly instead of clicking a button.
            game.Run("call " + Tips + " Close");
            Assert.False(game.Active(Tips));
            game.NoErrors();
        }

        /// <summary>
        /// The key holds "date,count". At 5 today, diamonds can't be watched; 5 from a day ago
        /// resets to 0/5. For hints the button is still enabled at 999 and disabled at 1000, with
        /// the text showing the raw count over 10.
        /// </summary>
        [Theory]
        [InlineData("diamond", "node_addDiamonds", "AddDiamondsCountKey", 0, 5, false, "5/5")]
        [InlineData("diamond", "node_addDiamonds", "AddDiamondsCountKey", 1, 5, true, "0/5")]
        [InlineData("promptProps", "node_addProps", "AddPropsCountKey", 0, 999, true, "999/10")]
        [InlineData("promptProps", "node_addProps", "AddPropsCountKey", 0, 1000, false, "1000/10")]
        public void TodaysWatchCountCapsTheDialogAndANewDayResetsIt(string bar, string node, string key, int daysAgo, int count, bool watchable, string shown)
        {
            // The date is written minus daysAgo in the default DateTime string form, followed by
            // the count.
            using var game = new Game(prepare: _ => PlayerPrefs.SetString(key, DateTime.Now.AddDays(-daysAgo) + "," + count));
            game.Run("click " + Game.Selection + "/tapBar_top/" + bar);
            Assert.Contains(shown, game.Text(Tips + "/" + node + "/text_description"));
            Assert.Equal(watchable, game.Get<Button>(Tips + "/" + node + "/btn_watch").interactable);
            game.NoErrors();
        }

        /// <summary>
        /// null means no saved value and gives 3; 1 from yesterday is topped up to 3; 7 from
        /// yesterday stays 7, as it is already above 3.
        /// </summary>
        [Theory]
        [InlineData(null, "3")]
        [InlineData(1, "3")]
        [InlineData(7, "7")]
        public void HintsAreToppedUpToThreeOnANewDay(int? yesterday, string shown)
        {
            using var game = new Game(prepare: _ =>
            {
                if (yesterday != null) PlayerPrefs.SetString("NumberOfProps", DateTime.Now.AddDays(-1) + "," + yesterday);
            });
            Assert.Equal(shown, game.Text(Game.Selection + "/tapBar_top/promptProps"));
            // UpdateNumberOfProps returns the new count, and GetNumberOfProps must agree with it;
            // for example, 7 becomes 6.
            int spent = int.Parse(shown) - 1;
            Assert.Equal(spent, GlobalControl.Instance.UpdateNumberOfProps(-1));
            Assert.Equal(spent, GlobalControl.Instance.GetNumberOfProps());
            game.NoErrors();
        }

        [Fact]
        public void AThemeIsRefusedWithTooFewDiamondsAndBoughtWithEnough()
        {
            using var game = new Game();
            const string Buy = Tips + "/node_whetherToBuyThemes/btn_buy";
            // Takes the sign-in reward first, which leaves 10 diamonds (asserted below), then
            // opens the first theme and its buy button.
            game.Run("click " + Game.Selection + "/panel_SignIn/btn_Receive", "click " + Game.Selection + "/tapBar_bottom/btn_Themes", "frames 30",
                "click " + Game.Selection + "/panel_Themes/scroll_Themes/Viewport/Content/item_Theme(Clone)", "frames 10",
                "click " + Game.Selection + "/panel_ShowAlone/node_theme/description/btn_buy");
            Assert.Equal("30", game.Text(Tips + "/node_whetherToBuyThemes/node_price"));
            // With 10 diamonds against a price of 30, Buy opens the add-diamonds dialog instead of
            // buying.
            game.Run("click " + Buy);
            Assert.True(game.Active(Tips + "/node_addDiamonds"));
            Assert.False(GlobalControl.Instance.GetThemePurchased("Flowers"));
            Assert.Equal(10, GlobalControl.Instance.GetNumberOfDiamonds());

            AdsManager.MakeRewardVideoReadyForTest();
            // The watched video adds 20, making 30, so the second Buy succeeds and leaves 0.
            game.Run("click " + Tips + "/node_addDiamonds/btn_watch", "click " + Buy);
            Assert.True(GlobalControl.Instance.GetThemePurchased("Flowers"));
            Assert.Equal(0, GlobalControl.Instance.GetNumberOfDiamonds());
            Assert.Equal("0", game.Text(Game.Selection + "/tapBar_top/diamond"));
            Assert.False(game.Active(Tips));
            Assert.False(game.Active(Game.Selection + "/panel_ShowAlone/node_theme/description/btn_buy"));
            Assert.Contains("event subject {subject_pay=Flowers}", Umeng.Analytics.Calls);
            game.NoErrors();
        }

        [Theory]
        [InlineData(false, null, false)]
        [InlineData(true, null, true)]
        [InlineData(true, "ocean_01,garden_01", false)]
        public void APictureShowsLockedOnlyAfterTheFirstDayUntilUnlocked(bool afterFirstDay, string unlocked, bool locked)
        {
            using var game = afterFirstDay ? AfterTheFirstDay(unlocked) : new Game();
            // Cases: on the first day nothing is locked; after it garden_01 is locked; an unlocked
            // list containing garden_01 removes the lock.
            Assert.Equal(locked, game.Active(Tile + "/node_lock"));
            // A locked tile opens the unlock dialog instead of the game panel.
            game.Run("click " + Tile, "frames 5");
            Assert.Equal(locked, game.Active(Unlock));
            Assert.Equal(!locked, game.Active("Canvas/GamePanel(Clone)"));
            game.NoErrors();
        }

        [Fact]
        public void ALockedPicturesNoVideoUnlockOpensItForThisRunOnly()
        {
            using var game = AfterTheFirstDay();
            game.Run("click " + Tile);
            // With no video, Watch is disabled and Reload stays hidden until a load failure is
            // reported.
            Assert.False(game.Get<Button>(Unlock + "/btn_watch").interactable);
            Assert.False(game.Active(Unlock + "/btn_reload"));
            game.Run("call " + Tips + " UnlockTextureItemVideoLoadFail");
            Assert.Equal("视频加载失败", game.Text(Unlock + "/text_description"));
            game.Run("click " + Unlock + "/btn_reload");
            Assert.Equal("视频正在加载中...", game.Text(Unlock + "/text_description"));
            Assert.False(game.Active(Unlock + "/btn_reload"));

            // The no-video unlock shows an interstitial and puts garden_01 only in
            // TempUnlockedImages, not in UnlockedImages.
            game.Run("click " + Unlock + "/btn_fakeUnlock");
            Assert.Contains("interstitial show", AdsManager.Calls);
            Assert.False(game.Active(Tips));
            Assert.False(game.Active(Tile + "/node_lock"));
            Assert.Equal(new[] { "garden_01" }, GlobalControl.TempUnlockedImages);
            Assert.Empty(GlobalControl.UnlockedImages);
            game.Run("click " + Tile, "frames 5");
            Assert.True(game.Active("Canvas/GamePanel(Clone)"));

            // After World.Reset and a fresh Start, the temporary unlock is gone and the lock shows
            // again.
            World.Reset();
            game.Start();
            Assert.True(game.Active(Tile + "/node_lock"));
            game.NoErrors();
        }

        [Fact]
        public void AWatchedUnlockVideoOpensThePictureForGood()
        {
            using var game = AfterTheFirstDay();
            // With a video ready, clicking the locked tile plays it at once: no dialog opens and
            // garden_01 joins UnlockedImages.
            AdsManager.MakeRewardVideoReadyForTest();
            game.Run("click " + Tile);
            Assert.False(game.Active(Unlock));
            Assert.Equal(new[] { "garden_01" }, GlobalControl.UnlockedImages);
            Assert.False(game.Active(Tile + "/node_lock"));
            Assert.Contains("event video UnLockTextureItem", Umeng.Analytics.Calls);
            game.NoErrors();
        }

        [Fact]
        public void AVideoThatLoadsWhileTheFailureDialogIsOpenCanStillBeWatched()
        {
            using var game = AfterTheFirstDay();
            // The first SurveillanceVideoLoading call, made with no video, leaves Watch disabled;
            // the second, after the video is ready, enables it and shows the success text.
            game.Run("click " + Tile, "call " + Tips + " SurveillanceVideoLoading");
            Assert.False(game.Get<Button>(Unlock + "/btn_watch").interactable);
            AdsManager.MakeRewardVideoReadyForTest();
            game.Run("call " + Tips + " SurveillanceVideoLoading");
            Assert.Equal("视频加载成功", game.Text(Unlock + "/text_description"));
            game.Run("click " + Unlock + "/btn_watch");
            Assert.False(game.Active(Tips));
            Assert.Equal(new[] { "garden_01" }, GlobalControl.UnlockedImages);
            game.NoErrors();
        }

        [Fact]
        public void TheWatchVideoPopupAsksForTheUnlockVideoAndCloses()
        {
            using var game = AfterTheFirstDay();
            game.Run("click " + Tile, "call " + Tips + " Close");
            var popup = new GameObject("WatchVideoPopup").AddComponent<WatchVideoPopup>();
            // The new component must be the same object GlobalControl holds in its private
            // watchVideoPopup field, which is read here through reflection.
            Assert.Same(popup, typeof(GlobalControl).GetField("watchVideoPopup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GlobalControl.Instance));
            // Set by hand so WatchVideo and CloseButtonClick act as if the popup is on screen.
            popup.isShowing = true;
            // With no video ready, WatchVideo falls back to the locked picture's unlock dialog.
            game.Run("call WatchVideoPopup WatchVideo");
            Assert.True(game.Active(Unlock));
            game.Run("call " + Tips + " Close");

            AdsManager.MakeRewardVideoReadyForTest();
            // With a video ready, WatchVideo unlocks garden_01 for good, and CloseButtonClick
            // moves the animator to its hide state and clears isShowing.
            game.Run("call WatchVideoPopup WatchVideo", "call WatchVideoPopup CloseButtonClick");
            Assert.Equal(new[] { "garden_01" }, GlobalControl.UnlockedImages);
            Assert.Equal("WatchVedioPopup_hide", popup.animator.CurrentState);
            Assert.False(popup.isShowing);
            game.NoErrors();
        }
    }
}
