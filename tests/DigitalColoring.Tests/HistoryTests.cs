/*
 * Tests the history tab of the selection screen, its popup and the record store behind it. Works
 * builds record JSON and writes it through HistoricalManager as a Game prepare step, so the
 * records exist before the game starts. OpenTile drives the tab to a tile and opens its popup.
 * HistoryTests reads tile order and progress text, the tab buttons' sprites and the files in the
 * data path. It checks saving, deleting, continuing and replaying a work, and a save, load and
 * delete round trip through GlobalControl.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DigitalColoring.Tests
{
    /// <summary>Saved works written through HistoricalManager as the colouring screen writes them, before the game starts.</summary>
    static class Works
    {
        /// <summary>
        /// AlbumName comes from the name's prefix: garden gives Garden, ocean gives Ocean, anything
        /// else gives Puzzles. The day is zero-padded into StorageTime, so day 3 gives "-03", and
        /// later days sort as newer. NumberOfPrompts is always 3.
        /// </summary>
        public static string Json(string name, string progress, int day, params int[] parts)
            => "{\"AlbumName\":\"" + (name.StartsWith("garden") ? "Garden" : name.StartsWith("ocean") ? "Ocean" : "Puzzles") + "\",\"TextureInfoName\":\"" + name
            + "\",\"ColoringProgress\":\"" + progress + "\",\"NumberOfPrompts\":3,\"StorageTime\":\"2025-01-" + day.ToString("00")
            + " 10:00:00\",\"List_HistoricalColoring\":[" + string.Join(",", parts) + "]}";

        /// <summary>A Game prepare step: each work is (name, progress, day of its StorageTime, coloured part ids).</summary>
        public static Action<string> Save(params (string name, string progress, int day, int[] parts)[] works) => dataPath =>
        {
            // The dataPath argument is not used; the manager itself decides where the record files
            // go.
            var manager = new HistoricalManager(null);
            foreach (var w in works) manager.SaveHistoricalObject(w.name, Json(w.name, w.progress, w.day, w.parts));
        };

        /// <summary>The first launch was in 2025 (not today), plus other PlayerPrefs entries.</summary>
        public static void PastFirstLaunch(string dataPath, string more = "")
            => File.WriteAllText(Path.Combine(dataPath, "PlayerPrefs.json"), "{\"ApplicationFirstLaunchDate\":\"2025-01-01 00:00:00\"" + more + "}");

        /// <summary>
        /// Path of the history panel inside the selection screen; the popup path below sits beside
        /// it.
        /// </summary>
        public const string History = Game.Selection + "/panel_Historical";
        public const string Popup = Game.Selection + "/panel_SelectedHistorical";

        /// <summary>Opens the history tab (and the completed list) and taps the first tile of the list shown.</summary>
        public static void OpenTile(Game game, bool completed)
        {
            // Thirty frames give the tab time to build its tile lists before anything in them is
            // clicked.
            game.Run("click " + Game.Selection + "/tapBar_bottom/btn_HistoricalAlbum", "frames 30");
            if (completed) game.Run("click " + History + "/tapBar/btn_showCompletedScroll", "frames 20");
            // The path names no index, so the click lands on the first tile matching it.
            game.Run("click " + History + (completed ? "/scroll_Completed" : "/scroll_Undone") + "/Viewport/Content/item_Texture(Clone)", "frames 3");
        }
    }

    public class HistoryTests
    {
        /// <summary>
        /// Lists the visible tiles in reading order: higher anchoredPosition.y comes first, then
        /// lower x. Inactive children are skipped. Each tile maps to "done" when its completion
        /// mark is active, otherwise to its progress text.
        /// </summary>
        static string[] Tiles(Game game, string list) => game.Find(Works.History + "/" + list + "/Viewport/Content").transform.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).OrderBy(t => -((RectTransform)t).anchoredPosition.y).ThenBy(t => ((RectTransform)t).anchoredPosition.x)
            .Select(t => t.Find("node_completed").gameObject.activeSelf ? "done" : t.Find("node_coloringProgress/text_coloringProgress").GetComponent<Text>().text).ToArray();

        /// <summary>
        /// Sprite names of the album, undone and completed tab buttons, in that order; their _on or
        /// _off suffix shows which tab is selected.
        /// </summary>
        static string[] Sprites(Game game) => new[] { Game.Selection + "/tapBar_bottom/btn_HistoricalAlbum", Works.History + "/tapBar/btn_showUndoneScroll", Works.History + "/tapBar/btn_showCompletedScroll" }
            .Select(p => game.Get<Image>(p).sprite.name).ToArray();

        [Fact]
        public void HistoryTabListsSavedWorksNewestFirstAndItsPopupSavesAndDeletes()
        {
            using var game = new Game(prepare: dp =>
            {
                // garden_01 at 40% on day 1, ocean_01 complete on day 2, garden_02 at 20% on day
                // 3. The undone list shows newest first (20%, then 40%), and ocean_01 goes to the
                // completed list.
                Works.Save(("garden_01", "40%", 1, new[] { 0, 1 }), ("ocean_01", "100%", 2, new[] { 0, 1, 2, 3 }), ("garden_02", "20%", 3, new[] { 0 }))(dp);
                // An 8x6 thumbnail for garden_01 only; the dump below expects 4x3, because stored
                // thumbnails are halved in each axis.
                new HistoricalManager(null).SaveHistoricalColoring("garden_01", new Texture2D(8, 6));
            });
            game.Run("click " + Game.Selection + "/tapBar_bottom/btn_HistoricalAlbum", "frames 30");
            Assert.Equal(new[] { "20%", "40%" }, Tiles(game, "scroll_Undone"));
            Assert.Equal(new[] { "btn_HistoricalAlbum_on", "btn_ShowUndoneScroll_on", "btn_ShowCompletedScroll_off" }, Sprites(game));
            string dump = game.Run("dump " + Works.History);
            // Splitting on the marker and subtracting one counts its occurrences: both undone
            // tiles show a 1024x1024 line draft.
            Assert.Equal(2, dump.Split("rawImg_lineDraft texture=1024x1024").Length - 1);
            Assert.Contains("rawImg_historicalColoring texture=4x3", dump);
            Assert.False(game.Active(Works.History + "/scroll_Completed"));

            game.Run("click " + Works.History + "/tapBar/btn_showCompletedScroll", "frames 20");
            Assert.False(game.Active(Works.History + "/scroll_Undone"));
            Assert.Equal(new[] { "done" }, Tiles(game, "scroll_Completed"));
            Assert.Equal(new[] { "btn_HistoricalAlbum_on", "btn_ShowUndoneScroll_off", "btn_ShowCompletedScroll_on" }, Sprites(game));
            game.Run("click " + Works.History + "/scroll_Completed/Viewport/Content/item_Texture(Clone)", "frames 3");
            // For a completed work Share is enabled and Continue is hidden; the undone popup below
            // shows the opposite, with Share disabled and Save hidden.
            Assert.True(game.Get<Button>(Works.Popup + "/btn_Share").interactable);
            Assert.False(game.Active(Works.Popup + "/btn_Continue"));
            game.Run("click " + Works.Popup + "/btn_Save", "frames 3");
            Assert.True(game.Active("Canvas/TipsPanel/node_savePicture/text_success"));
            Assert.Single(Directory.GetFiles(game.DataPath, "*.png"));
            game.Run("click " + Works.Popup + "/btn_Cancel", "frames 1");
            Assert.False(game.Active(Works.Popup));

            game.Run("click " + Works.History + "/tapBar/btn_showUndoneScroll", "frames 20", "click " + Works.History + "/scroll_Undone/Viewport/Content/item_Texture(Clone)", "frames 3");
            Assert.False(game.Get<Button>(Works.Popup + "/btn_Share").interactable);
            Assert.False(game.Active(Works.Popup + "/btn_Save"));
            // Delete only opens a confirmation: the popup stays open and the record still exists
            // until btn_delete is clicked.
            game.Run("click " + Works.Popup + "/btn_Delete", "frames 1");
            Assert.True(game.Active(Works.Popup));
            Assert.True(GlobalControl.Instance.IsThereHistory("garden_02"));
            game.Run("click Canvas/TipsPanel/node_deleteSelectedHistorical/btn_delete", "frames 20");
            Assert.False(GlobalControl.Instance.IsThereHistory("garden_02"));
            Assert.False(game.Active(Works.Popup) || game.Active("Canvas/TipsPanel"));
            // Only garden_01 remains in the undone list after garden_02 is deleted.
            Assert.Equal(new[] { "40%" }, Tiles(game, "scroll_Undone"));
            game.NoErrors();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ContinuePlaysTheWorkAndReplayPlaysItFromTheStartAfterAsking(bool replay)
        {
            using var game = new Game(prepare: Works.Save(("garden_01", "40%", 1, new[] { 0, 1 })));
            Works.OpenTile(game, completed: false);
            // Continue opens the work at once; Replay first asks through a TipsPanel confirmation,
            // which the replay case then accepts.
            game.Run("click " + Works.Popup + (replay ? "/btn_Replay" : "/btn_Continue"), "frames 1");
            Assert.Equal(replay, game.Active("Canvas/TipsPanel/node_replaySelectedHistorical"));
            if (replay) game.Run("click Canvas/TipsPanel/node_replaySelectedHistorical/btn_replay");
            game.Run("frames 30");
            var item = (TextureItem)GlobalControl.Instance.GetCurrentGameTextureItem();
            Assert.Equal("garden_01", item.textureInfoName);
            // Replay restarts the work at "0%" with an empty part list, while Continue keeps the
            // saved 40% and two parts.
            Assert.Equal(replay ? "0%" : "40%", item.HistoricalObj.ColoringProgress);
            Assert.Equal(replay ? 0 : 2, item.HistoricalObj.List_HistoricalColoring.Count);
            Assert.Contains("GamePanel(Clone)\n", game.Run("dump Canvas"));
            Assert.Contains("SelectionPanel(Clone) hidden", game.Run("dump Canvas"));
            game.NoErrors();
        }

        [Fact]
        public void HistoryRecordsSaveLoadAndDeleteThroughTheirHashedFileNames()
        {
            using var game = new Game();
            var saved = new HistoricalObject("Ocean", "ocean_02", "ocean", false, false, true);
            saved.SetColoringProgress("60%");
            saved.List_HistoricalColoring.AddRange(new[] { 3, 1 });
            saved.UpdateStorageTime();
            GlobalControl.Instance.SaveHistoricalObject("ocean_02", LitJson.JsonMapper.ToJson(saved));
            GlobalControl.Instance.SaveHistoricalColoring("ocean_02", new Texture2D(10, 7));
            // A non-null starting value, so the later Assert.Null proves the callback ran and
            // returned null rather than never running.
            string json = "unread";
            Texture2D thumbnail = null;
            // Both loads finish asynchronously, so their callbacks only fill json and thumbnail
            // after the frames run below.
            GlobalControl.Instance.StartCoroutine(GlobalControl.Instance.LoadHistoricalObjectIEnumerator("ocean_02", j => json = j));
            GlobalControl.Instance.LoadHistoricalColoring("ocean_02", t => thumbnail = t);
            game.Run("frames 3");
            var loaded = GlobalControl.Instance.ParseHistoricalObject(json);
            // NumberOfPrompts is never set here, so the 3 comes from the constructed object and
            // survives the JSON round trip.
            Assert.Equal(("ocean_02", "ocean", "60%", 3, saved.StorageTime, true), (loaded.TextureInfoName, loaded.TextureInfoFolderName, loaded.ColoringProgress, loaded.NumberOfPrompts, loaded.StorageTime, loaded.IsColorful));
            Assert.Equal(new[] { 3, 1 }, loaded.List_HistoricalColoring);
            // 10x7 is stored as 5x3: each side is halved, and the odd 7 rounds down.
            Assert.Equal((5, 3), (thumbnail.width, thumbnail.height));

            GlobalControl.Instance.DeleteHistoricalObject("ocean_02");
            Assert.False(GlobalControl.Instance.IsThereHistory("ocean_02"));
            // Deleting removes both the JSON record and the thumbnail, leaving no file anywhere
            // under Historical.
            Assert.Empty(Directory.GetFiles(Path.Combine(game.DataPath, "Historical"), "*", SearchOption.AllDirectories));
            GlobalControl.Instance.StartCoroutine(GlobalControl.Instance.LoadHistoricalObjectIEnumerator("ocean_02", j => json = j));
            GlobalControl.Instance.LoadHistoricalColoring("ocean_02", t => thumbnail = t);
            game.Run("frames 2");
            // Loading a deleted record passes null to both callbacks.
            Assert.Null(json);
            Assert.Null(thumbnail);
            game.NoErrors();
        }
    }
}
