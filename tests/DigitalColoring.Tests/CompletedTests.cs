/*
 * Exercises the completed screen that opens when a finished work is shared from the history popup.
 * Each test seeds saved records with Works.Save before the Game starts, and Share then drives the
 * UI to the panel. Assertions read back the colouring texture, the single saved JSON record, files
 * in the data path and the call logs of the ad and analytics stubs. ColouredRegions samples one
 * known pixel per region of ocean_01 to tell which regions are painted at a given frame, so both
 * the replay order and the repair of a bad part list can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DigitalColoring.Tests
{
    public class CompletedTests
    {
        /// <summary>
        /// Root path of the spawned completed panel; every UI path in this class is built from it.
        /// </summary>
        const string C = "Canvas/CompletedPanel(Clone)";
        // ocean_01's regions 0..3: a point inside each (texture pixels) and its colour.
        static readonly (int x, int y)[] Inside = { (512, 824), (300, 424), (724, 424), (512, 150) };
        /// <summary>
        /// Pixels are compared with exact Color32 equality, so a region counts as painted only when
        /// all four channels match. Regions 0 and 3 share one colour, so the region is identified
        /// by the sample position, not by the colour.
        /// </summary>
        static readonly Color32[] Colours = { new Color32(144, 190, 109, 255), new Color32(249, 199, 79, 255), new Color32(87, 117, 144, 255), new Color32(144, 190, 109, 255) };

        /// <summary>
        /// Yields null when the raw image, its texture or a Texture2D cast is missing, so
        /// ColouredRegions reports no regions instead of throwing.
        /// </summary>
        static Texture2D Coloring(Game game) => game.Get<RawImage>(C + "/panel_normal/picture/mask/rawImg_coloring")?.texture as Texture2D;
        /// <summary>
        /// Returns the ids in ascending order whatever order they were painted in: with regions 2
        /// and 0 painted it gives [0, 2]. A missing texture gives an empty array, because the null
        /// check is made for each index.
        /// </summary>
        static int[] ColouredRegions(Game game) => Enumerable.Range(0, 4).Where(i => Coloring(game) != null && ((Color32)Coloring(game).GetPixel(Inside[i].x, Inside[i].y)).Equals(Colours[i])).ToArray();

        /// <summary>Opens a completed work's completed screen through the history popup's Share and runs frames until it shows.</summary>
        static void Share(Game game)
        {
            Works.OpenTile(game, completed: true);
            game.Run("click " + Works.Popup + "/btn_Share");
            // Polls one frame at a time for at most 30 frames and stops as soon as panel_normal is
            // active; if it never appears, the loop just ends and the later assertions fail.
            for (int i = 0; i < 30 && !game.Active(C + "/panel_normal"); i++) game.Run("frames 1");
        }

        /// <summary>
        /// Single() throws unless exactly one JSON file exists under Historical/Json, so each call
        /// also checks that only one record is stored.
        /// </summary>
        static HistoricalObject Record(Game game) => GlobalControl.Instance.ParseHistoricalObject(File.ReadAllText(Directory.GetFiles(Path.Combine(game.DataPath, "Historical/Json")).Single()));

        [Fact]
        public void CompletedScreenReplaysTheWorkRegionByRegionThenSavesSharesAndGoesBack()
        {
            // The part list 2,0,3,1 is the order the replay is expected to paint in.
            using var game = new Game(prepare: Works.Save(("ocean_01", "100%", 2, new[] { 2, 0, 3, 1 })));
            Share(game);
            // Continue stays hidden while the replay is still running.
            Assert.False(game.Active(C + "/panel_normal/tapBar/btn_continue"));
            var steps = new List<string>();
            // Samples the painted set on each of 20 frames and adds it only when it differs from
            // the last entry, so the list holds distinct stages. Frames before the first paint
            // give "", and SkipWhile drops those below.
            for (int i = 0; i < 20; i++, game.Run("frames 1"))
                if (steps.LastOrDefault() != string.Join(",", ColouredRegions(game))) steps.Add(string.Join(",", ColouredRegions(game)));
            // Sorted snapshots that follow the saved order: 2, then 0 gives "0,2", then 3 gives
            // "0,2,3", then 1 completes the set.
            Assert.Equal(new[] { "2", "0,2", "0,2,3", "0,1,2,3" }, steps.SkipWhile(s => s == "").ToArray());

            game.Run("click " + C + "/panel_normal/tapBar/btn_saveAsPicture", "frames 3");
            Assert.True(game.Active("Canvas/TipsPanel/node_savePicture/text_success"));
            // Save-as-picture must write exactly one PNG at the root of the data path.
            Assert.Single(Directory.GetFiles(game.DataPath, "*.png"));
            game.Run("click " + C + "/panel_normal/tapBar/btn_share", "frames 5");
            Assert.True(File.Exists(Path.Combine(game.DataPath, "shareImage.png")));
            Assert.False(game.Active("GamePanelCanvas/CompletedPanel"));
            game.Run("click " + C + "/panel_normal/tapBar/btn_goBack", "frames 1");
            Assert.Contains("CompletedPanel(Clone) hidden", game.Run("dump Canvas"));
            Assert.Contains("SelectionPanel(Clone)\n", game.Run("dump Canvas"));
            // StorageTime still equals the seeded day-2 value, so showing a record whose part list
            // is already complete does not save it again (compare the repair test).
            Assert.Equal("2025-01-02 10:00:00", Record(game).StorageTime);
            game.NoErrors();
        }

        /// <summary>
        /// The first case lacks parts 2 and 3; the second has unknown ids 7 and 9. The expected
        /// lists keep the known saved ids in their order, drop unknown ids and append missing ones
        /// in ascending order.
        /// </summary>
        [Theory]
        [InlineData(new[] { 1, 0 }, new[] { 1, 0, 2, 3 })]
        [InlineData(new[] { 0, 7, 1, 2, 3, 9 }, new[] { 0, 1, 2, 3 })]
        public void ARecordWhosePartListDiffersIsRepairedAndSavedAgainWhenShown(int[] saved, int[] repaired)
        {
            using var game = new Game(prepare: Works.Save(("ocean_01", "100%", 2, saved)));
            Share(game);
            // Directly after Share the replay has not yet painted all four regions.
            Assert.NotEqual(4, ColouredRegions(game).Length);
            game.Run("frames 30");
            Assert.Equal(4, ColouredRegions(game).Length);
            Assert.Equal(repaired, Record(game).List_HistoricalColoring);
            // A changed StorageTime shows the repaired record was written again.
            Assert.NotEqual("2025-01-02 10:00:00", Record(game).StorageTime);
            var thumbnail = new Texture2D(1, 1);
            // Single() checks there is one thumbnail file; LoadImage replaces the 1x1 placeholder
            // with the decoded image.
            thumbnail.LoadImage(File.ReadAllBytes(Directory.GetFiles(Path.Combine(game.DataPath, "Historical/Picture")).Single()));
            Assert.Equal((512, 512), (thumbnail.width, thumbnail.height));
            // The thumbnail is sampled at half coordinates: region 2's point (724, 424) becomes
            // (362, 212).
            Assert.Equal(Colours[2], (Color32)thumbnail.GetPixel(Inside[2].x / 2, Inside[2].y / 2));
            game.NoErrors();
        }

        [Fact]
        public void ACompletedPuzzleShowsItsCompletionPictureAndTheActivityRewardOnlyOnce()
        {
            using var game = new Game(prepare: Works.Save(("daily_01", "100%", 9, new[] { 0, 1, 2 }), ("daily_02", "100%", 3, new[] { 0, 1, 2 }),
                ("daily_03", "100%", 2, new[] { 0, 1, 2 }), ("daily_04", "100%", 1, new[] { 0, 1, 2 })));
            // The call logs are checked with Assert.Single after each visit, so the second visit
            // must not add another videoplaque call or puzzle_amount event.
            for (int visit = 0; visit < 2; visit++)
            {
                Share(game);
                game.Run("click " + C + "/panel_normal/tapBar/btn_continue", "frames 10");
                // With every piece done, Continue hides both panel_normal and panel_puzzle_undone
                // and shows panel_puzzle_done.
                Assert.False(game.Active(C + "/panel_normal") || game.Active(C + "/panel_puzzle_undone"));
                Assert.Contains("rawImg_completionDiagram texture=1024x1024", game.Run("dump " + C + "/panel_puzzle_done"));
                Assert.Single(AdsManager.Calls, "videoplaque");
                Assert.Single(Umeng.Analytics.Calls, c => c.Contains("puzzle_amount"));
                game.Run("click " + C + "/panel_puzzle_done/tapBar/btn_goBack", "frames 5");
            }
            game.NoErrors();
        }

        [Theory]
        [InlineData("puzzle1", 4, false, "50%", "puzzle1_03")]
        [InlineData("puzzle1", 4, true, "50%", "TipsPanel/node_rewardVideoFailsToLoad_unlockTextureItem")]
        [InlineData("daily", 4, true, "50%", "TipsPanel/node_nextPuzzleOpensTomorrow")]
        [InlineData("puzzle1", 1, false, "25%", "puzzle1_02")]
        public void ContinueShowsThePuzzleProgressAndNextOpensTheNextOpenPiece(string puzzle, int records, bool pastFirstLaunch, string progress, string expected)
        {
            // PlayerPrefs JSON fragment whose key joins the activity's start and end as
            // current-culture short dates. Its value holds the current time followed by ",True,1".
            // The leading comma lets PastFirstLaunch append it inside its object.
            string receivedOne = ",\"ActivityPuzzlesData_" + DateTime.Parse("2025-01-01").ToShortDateString() + "-" + DateTime.Parse("2036-01-01").ToShortDateString() + "\":\"" + DateTime.Now + ",True,1\"";
            using var game = new Game(prepare: dp =>
            {
                // Take(records) keeps the first n works. With 4, two are done and two are at 33%,
                // and the screen shows 50%. With 1, only _01 is saved and it shows 25%, so
                // progress is completed pieces out of four.
                Works.Save(new[] { (puzzle + "_01", "100%", 9, new[] { 0, 1, 2 }), (puzzle + "_02", "100%", 3, new[] { 0, 1, 2 }),
                    (puzzle + "_03", "33%", 2, new[] { 0 }), (puzzle + "_04", "33%", 1, new[] { 0 }) }.Take(records).ToArray())(dp);
                if (pastFirstLaunch) Works.PastFirstLaunch(dp, receivedOne);
            });
            Share(game);
            game.Run("click " + C + "/panel_normal/tapBar/btn_continue", "frames 10");
            Assert.Equal("这幅拼图已完成" + progress, game.Text(C + "/panel_puzzle_undone/Text"));
            game.Run("click " + C + "/panel_puzzle_undone/tapBar/btn_next", "frames 20");
            // A value containing '/' is a TipsPanel node path, meaning Next was refused and the
            // undone panel stays; any other value is the name of the piece that Next should open.
            if (expected.Contains('/'))
            {
                Assert.True(game.Active("Canvas/" + expected));
                Assert.True(game.Active(C + "/panel_puzzle_undone"));
            }
            else
            {
                Assert.Equal(expected, ((TextureItem)GlobalControl.Instance.GetCurrentGameTextureItem()).textureInfoName);
                Assert.Contains(Umeng.Analytics.Calls, c => c.Contains("picture_playGame=" + expected));
                Assert.Contains("CompletedPanel(Clone) hidden", game.Run("dump Canvas"));
                Assert.Contains("GamePanel(Clone)\n", game.Run("dump Canvas"));
            }
            game.NoErrors();
        }
    }
}
