/*
 * Drives the selection screen through the Game harness with scripted commands such as click, drag,
 * frames, call and key, then checks the scene hierarchy, texture sizes, PlayerPrefs, analytics
 * calls and logged errors. The path constants all extend Game.Selection, so each test names scene
 * objects by slash-separated paths. The small helpers turn scene state into plain values: active
 * children, anchored positions, "WxH" texture sizes and page numbers. Tests that need an earlier
 * state seed PlayerPrefs in the prepare callback before the screen starts, or call Restart to see
 * what a second start keeps. Most tests end with NoErrors, so any logged error fails them.
 */
using System;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DigitalColoring.Tests
{
    /// <summary>The selection screen: albums, banners, themes, Discover and settings, puzzles, the activity album, the top bar, the back key.</summary>
    public class SelectionTests
    {
        const string S = Game.Selection;
        const string Albums = S + "/panel_Normal/scroll_AlbumParent";
        /// <summary>
        /// The first album's own vertical scroll sits inside the horizontal album pager, and tests
        /// drag it to reach both scrolls.
        /// </summary>
        const string Garden = Albums + "/Viewport/Content/scroll_Children(Clone)#0";
        const string Banners = S + "/scroll_Banner";
        const string Discover = S + "/panel_Discover/scroll_Discover/Viewport/Content";
        const string Activity = Discover + "/ActivityAlbum/scroll_ActivityAlbum/Viewport/Content";
        const string Alone = S + "/panel_ShowAlone";

        /// <summary>
        /// Only children with activeSelf set are returned, so inactive tiles are left out. The
        /// order is hierarchy order over direct children only.
        /// </summary>
        static Transform[] Children(Game game, string path) => game.Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
        static Vector2 Pos(Transform t) => ((RectTransform)t).anchoredPosition;
        /// <summary>The child at the path, or null (Transform.Find would create it).</summary>
        static Transform Child(Transform t, string path)
        {
            // Walks one name segment at a time among direct children and takes the first match on
            // duplicate names. A missing segment turns t null, and the ?. keeps it null for the
            // remaining segments.
            foreach (string p in path.Split('/')) t = t?.Cast<Transform>().FirstOrDefault(c => c.name == p);
            return t;
        }
        /// <summary>
        /// Gives the RawImage texture size as "WxH", or "none" when the child is missing or has no
        /// texture, so the assertions compare plain strings.
        /// </summary>
        static string Texture(Transform t, string child) => Child(t, child)?.GetComponent<RawImage>().texture is Texture x ? x.width + "x" + x.height : "none";
        /// <summary>
        /// Uses activeInHierarchy, so a child under an inactive parent counts as off. A missing
        /// child gives false.
        /// </summary>
        static bool On(Transform t, string child) => Child(t, child)?.gameObject.activeInHierarchy == true;
        /// <summary>Rows (from the top) of the Garden tiles in view.</summary>
        static int[] GardenRows(Game game) => Children(game, Garden + "/Viewport/Content").Select(t => (int)((-Pos(t).y - 250) / 520)).Distinct().OrderBy(r => r).ToArray();
        /// <summary>
        /// Recycled prefabs are parked under a root named with this prefix plus the prefab name.
        /// First throws if that root does not exist yet.
        /// </summary>
        static GameObject Pool(string prefab) => World.Roots.First(r => r.name == "_defaultParent-SelectionPrefabs/" + prefab);
        /// <summary>
        /// Reads CurrentPage from a VHScrollRect, and otherwise casts to BannerScroll. Any other
        /// ScrollRect type throws InvalidCastException.
        /// </summary>
        static int Page(Game game, string path) => game.Get<ScrollRect>(path) is VHScrollRect v ? v.CurrentPage : ((BannerScroll)game.Get<ScrollRect>(path)).CurrentPage;
        /// <summary>
        /// Same Game object, fresh scene, so the second start sees only state kept outside the
        /// scene, such as saved settings and the cache folder checked below.
        /// </summary>
        static void Restart(Game game) { World.Reset(); game.Start(); }
        static Game OnDiscover()
        {
            var game = new Game();
            // The 30 frames let the Discover rows fill before the caller asserts on them.
            game.Run("click " + S + "/tapBar_bottom/btn_Discover", "frames 30");
            return game;
        }

        [Fact]
        public void AlbumTilesShowTheirLineDraftsAndGoBackToThePoolWhenScrolledOut()
        {
            using var game = new Game();
            var tiles = Children(game, Garden + "/Viewport/Content");
            Assert.Equal(6, tiles.Length);
            Assert.All(tiles, t => Assert.Equal("1024x1024", Texture(t, "mask/rawImg_lineDraft")));
            Assert.All(tiles, t => Assert.False(On(t, "node_lock")));
            Assert.Equal(new[] { 0, 1, 2 }, GardenRows(game));

            // A vertical drag of 1000 pixels scrolls row 0 out. The two frames give the scroll
            // time to recycle the tiles it left.
            game.Run("drag " + Garden + " 540 200 540 1200", "frames 2");
            Assert.Equal(new[] { 1, 2, 3 }, GardenRows(game));
            var pooled = Pool("item_Texture").transform.Cast<Transform>().ToArray();
            Assert.NotEmpty(pooled);
            // A tile going back to the pool is reset completely: it is deactivated, its texture is
            // dropped and its click listeners are removed.
            Assert.All(pooled, t => { Assert.False(t.gameObject.activeSelf); Assert.Equal("none", Texture(t, "mask/rawImg_lineDraft")); Assert.Equal(0, t.GetComponent<Button>().onClick.ListenerCount); });

            game.Run("drag " + Garden + " 540 1200 540 200", "frames 5");
            Assert.Equal(new[] { 0, 1, 2 }, GardenRows(game));
            // Each tile taken back from the pool has exactly one listener, so reuse does not add
            // to the listeners a tile had before.
            Assert.All(Children(game, Garden + "/Viewport/Content"), t => Assert.Equal(1, t.GetComponent<Button>().onClick.ListenerCount));

            string ocean = S + "/panel_Normal/btn_Scroll/Viewport/Content/btn_SlideToAlbum(Clone)#1";
            // The Ocean tab starts with its new badge. Opening the album clears it, swaps the on
            // and off tab sprites and logs its class_id event.
            Assert.True(game.Active(ocean + "/node_newIcon"));
            game.Run("click " + ocean, "frames 60");
            Assert.Equal(1, Page(game, Albums));
            Assert.Equal(1f, game.Get<ScrollRect>(Albums).horizontalNormalizedPosition, 3);
            Assert.Equal("btn_SlideToAlbum_on", game.Get<Image>(ocean).sprite.name);
            Assert.Equal("btn_SlideToAlbum_off", game.Get<Image>(S + "/panel_Normal/btn_Scroll/Viewport/Content/btn_SlideToAlbum(Clone)#0").sprite.name);
            Assert.False(game.Active(ocean + "/node_newIcon"));
            Assert.Contains("event class_id Ocean", Umeng.Analytics.Calls);
            game.NoErrors();
        }

        // Rows are 500 high, 520 apart, in a 1120 high viewport. A scroll follows the finger from
        // the drag's first step, so it moves the content by 9/10 of the drag.
        [Theory]
        [InlineData(100, new[] { 0, 1, 2 })]
        [InlineData(522, new[] { 0, 1, 2, 3 })]
        [InlineData(1000, new[] { 1, 2, 3 })]
        public void ATileIsInViewWhileItsTopOrBottomEdgeIsInTheViewport(int drag, int[] rows)
        {
            using var game = new Game();
            // Tracing the 9/10 rule: a 522 drag moves the content 469.8, which leaves row 0's
            // bottom edge at 30.2 and row 3's top edge at 1090.2, so four rows are in view. A 1000
            // drag moves it 900, which puts row 0's bottom at -400, out of view, and row 3's top
            // at 660.
            game.Run("drag " + Garden + " 540 100 540 " + (100 + drag), "frames 2");
            Assert.Equal(rows, GardenRows(game));
        }

        [Theory]
        [InlineData(Albums, -200, 0)]
        [InlineData(Albums, -260, 1)]
        [InlineData(Albums, 400, 0)]
        [InlineData(Banners, -200, 0)]
        [InlineData(Banners, -260, 1)]
        [InlineData(Banners, -900, 1)]
        public void ADragOfAFifthOfAPageTurnsOnePageAndTheScrollSnapsToIt(string scroll, int dx, int page)
        {
            using var game = new Game();
            // For the album pager, the drag lands on the Garden scroll inside it. So the pager
            // must pick up horizontal drags made over its vertical child.
            string target = scroll == Albums ? Garden : scroll;
            // The page threshold lies between the 200 and 260 pixel cases. A -900 drag on the
            // banners still turns only one page, and a 400 drag rightwards from page 0 stays on
            // page 0.
            game.Run($"drag {target} 540 700 {540 + dx} 700", "frames 60");
            Assert.Equal(page, Page(game, scroll));
            // childCount - 1 is the number of gaps between pages, so page p sits at p /
            // (childCount - 1). With five banners, page 1 sits at 0.25. Inactive children are
            // counted too.
            float pages = game.Find(scroll + "/Viewport/Content").transform.childCount - 1;
            Assert.Equal(page / pages, game.Get<ScrollRect>(scroll).horizontalNormalizedPosition, 3);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ALockedPictureShowsItsLockOnlyAfterTheFirstDay(bool firstDay)
        {
            // With no stored first-launch date the run counts as its first day. Storing a date two
            // days back is what makes the locked tile show, at row 0's position.
            using var game = new Game(prepare: _ => { if (!firstDay) PlayerPrefs.SetString("ApplicationFirstLaunchDate", DateTime.Now.AddDays(-2).ToString()); });
            var locked = Children(game, Garden + "/Viewport/Content").Where(t => On(t, "node_lock")).ToArray();
            Assert.Equal(firstDay ? 0 : 1, locked.Length);
            if (!firstDay) Assert.Equal(new Vector2(280, -250), Pos(locked[0]));
            game.NoErrors();
        }

        // ocean_02 is flagged isNew; its date is stamped the first time the album lists it.
        [Theory]
        [InlineData(0, null, false)]
        [InlineData(2, 2, false)]
        [InlineData(2, null, true)]
        public void ANewPictureShowsItsBadgeOnlyInItsFirstDayAfterTheFirstLaunchDay(int launchedDaysAgo, int? addedDaysAgo, bool badge)
        {
            // The three cases: launched today, so no badge; launched two days ago and stamped two
            // days ago, so no badge; launched two days ago and not yet stamped, so it is stamped
            // now and the badge shows.
            using var game = new Game(prepare: _ =>
            {
                PlayerPrefs.SetString("ApplicationFirstLaunchDate", DateTime.Now.AddDays(-launchedDaysAgo).ToString());
                if (addedDaysAgo is int days) PlayerPrefs.SetString("TextureItemDate_ocean_02", DateTime.Now.AddDays(-days).ToString());
            });
            // Clicking the second album tab pages to Ocean, whose tiles live under
            // scroll_Children(Clone)#1.
            game.Run("click " + S + "/panel_Normal/btn_Scroll/Viewport/Content/btn_SlideToAlbum(Clone)#1", "frames 60");
            var tiles = Children(game, Albums + "/Viewport/Content/scroll_Children(Clone)#1/Viewport/Content");
            Assert.Equal(3, tiles.Length);
            Vector2 ocean02 = GlobalControl.Instance.GetAlbumDict()["Ocean"].Dict_TextureItem["ocean_02"].NormalAlbumAnchoredPosition;
            // The badged tile is identified by comparing its anchored position with the one stored
            // on the ocean_02 texture item.
            Assert.Equal(badge ? new[] { ocean02 } : new Vector2[0], tiles.Where(t => On(t, "node_newIcon")).Select(Pos));
            game.NoErrors();
        }

        [Fact]
        public void TheSecondRunReadsTheLineDraftsFromTheCacheFolder()
        {
            using var game = new Game();
            // The 30 frames let the line drafts download and be written to the Cache folder before
            // the files are listed.
            game.Run("frames 30");
            var tex = new Texture2D(2, 2);
            string[] cached = Directory.GetFiles(Path.Combine(game.DataPath, "Cache"));
            Assert.NotEmpty(cached);
            // Overwriting every cached file with a 2x2 PNG marks them. A 2x2 draft after the
            // restart proves the tile came from the cache and not from the content source.
            foreach (string f in cached) File.WriteAllBytes(f, tex.EncodeToPNG());

            Restart(game);
            Assert.All(Children(game, Garden + "/Viewport/Content"), t => Assert.Equal("2x2", Texture(t, "mask/rawImg_lineDraft")));
            // The Ocean tab's new badge does not come back on the second start.
            Assert.False(game.Active(S + "/panel_Normal/btn_Scroll/Viewport/Content/btn_SlideToAlbum(Clone)#1/node_newIcon"));
            game.NoErrors();
        }

        [Fact]
        public void BannersLoadTurnEveryFiveSecondsAndMarkTheirPage()
        {
            using var game = new Game();
            var banners = Children(game, Banners + "/Viewport/Content");
            Assert.Equal(5, banners.Length);
            Assert.All(banners, b => Assert.Equal("1000x400", Texture(b, "img_banner")));
            var marks = game.Find(Banners + "/markcontent").transform;
            for (int turn = 0; turn < 3; turn++)
            {
                // Each 150 frames turns one page. Between turns, exactly one page mark's first
                // child is active: the one for the current page.
                game.Run("frames 150");
                int page = Page(game, Banners);
                // Five banners give four gaps, so page p sits at p/4.
                Assert.Equal(page / 4f, game.Get<ScrollRect>(Banners).horizontalNormalizedPosition, 3);
                Assert.Equal(new[] { page }, Enumerable.Range(0, 5).Where(i => marks.GetChild(i).GetChild(0).gameObject.activeSelf));
            }
            game.NoErrors();
        }

        [Theory]
        [InlineData(0, "node_puzzle", "banner_signin")]
        [InlineData(1, "node_featured/titile/qb", "banner_play")]
        [InlineData(2, "node_featured/titile/erciy", "banner_discover")]
        [InlineData(3, "node_theme", "banner_themes")]
        [InlineData(4, null, "banner_normal")]
        public void ABannerClickJumpsAsItsJumpTypeSays(int banner, string shown, string name)
        {
            using var game = new Game();
            game.Run($"click {Banners}/Viewport/Content/item_Banner(Clone)#{banner}", "frames 10");
            Assert.Contains("event banner_click " + name, Umeng.Analytics.Calls);
            // Banner 4 only logs its click and leaves the standalone panel hidden. Every other
            // banner opens that panel on its own node.
            Assert.Equal(shown != null, game.Active(Alone));
            if (shown == null) return;
            Assert.True(game.Active(Alone + "/" + shown));
            // The first path segment is the node that owns the scroll, for example node_featured
            // out of node_featured/titile/qb.
            var tiles = Children(game, Alone + "/" + shown.Split('/')[0] + "/Viewport/Content");
            // The puzzle node lists one card, while the featured and theme nodes each list two
            // tiles.
            Assert.Equal(banner == 0 ? 1 : 2, tiles.Length);
            if (banner == 3)
            {
                Assert.Equal("Flowers", game.Text(Alone + "/node_theme/description/text_ThemeName"));
                Assert.Equal("1000x400", Texture(game.Find(Alone + "/node_theme").transform, "themeBanner"));
            }
            game.NoErrors();
        }

        [Fact]
        public void BannerPicturesMissingOnTheServerKeepTheirLoadingMark()
        {
            // Created unstarted, so the content root can be redirected before anything loads.
            using var game = new Game(start: false);
            string root = Path.Combine(game.DataPath, "server");
            Directory.CreateDirectory(Path.Combine(root, "V2"));
            // Only the album config is copied into the new root. The banner pictures and each
            // album's picture list then fail with 404.
            File.Copy(Path.Combine(UnityEngine.Networking.UnityWebRequest.ContentRoot, "V2/album_config_v2.json"), Path.Combine(root, "V2/album_config_v2.json"));
            Environment.SetEnvironmentVariable("CONTENT_ROOT", root);
            game.Start();
            // A banner whose picture failed keeps node_loading on and its image hidden.
            Assert.All(Children(game, Banners + "/Viewport/Content"), b => { Assert.True(On(b, "node_loading")); Assert.False(On(b, "img_banner")); });
            // The five banner pictures and the six albums' picture lists, each failure reported once.
            Assert.Equal(11, UnityEngine.Debug.Errors.Count(e => e.Contains("404")));
        }

        [Theory]
        [InlineData(0, "Flowers", "11080", false, true)]
        [InlineData(0, "Flowers", "11080", true, false)]
        [InlineData(1, "Birds", "0", false, false)]
        public void AThemeCardOpensItsPicturesWithABuyButtonOnlyWhenUnpaid(int card, string name, string users, bool bought, bool buy)
        {
            // Storing ThemePurchased_ with the theme name marks that theme as bought before the
            // screen starts.
            using var game = new Game(prepare: _ => { if (bought) PlayerPrefs.SetInt("ThemePurchased_" + name, 1); });
            string item = S + "/panel_Themes/scroll_Themes/Viewport/Content/item_Theme(Clone)#" + card;
            game.Run("click " + S + "/tapBar_bottom/btn_Themes", "frames 10");
            Assert.Equal("btn_Themes_on", game.Get<Image>(S + "/tapBar_bottom/btn_Themes").sprite.name);
            Assert.Equal(name, game.Text(item + "/img_themeDescriptionBg/text_themeName"));
            Assert.Equal(users, game.Text(item + "/img_themeDescriptionBg/node_onlineUser/Text"));
            Assert.Equal("1080x433", Texture(game.Find(item).transform, "img_themeBanner"));

            game.Run("click " + item, "frames 10");
            Assert.False(game.Active(S + "/panel_Themes"));
            Assert.Equal(name, game.Text(Alone + "/node_theme/description/text_ThemeName"));
            Assert.Equal("1080x433", Texture(game.Find(Alone + "/node_theme").transform, "themeBanner"));
            // Birds shows no buy button even though it is unpaid, so whether the button appears
            // depends on the theme as well as on the purchase flag.
            Assert.Equal(buy, game.Active(Alone + "/node_theme/description/btn_buy"));
            if (buy) Assert.Equal("30 购买", game.Text(Alone + "/node_theme/description/btn_buy"));
            Assert.All(Children(game, Alone + "/node_theme/Viewport/Content"), t => Assert.Equal("1024x1024", Texture(t, "mask/rawImg_lineDraft")));

            // GoBack hides the standalone panel and shows the themes list again, with the same
            // card active.
            game.Run("click " + Alone + "/node_theme/btn_GoBack", "frames 5");
            Assert.False(game.Active(Alone));
            Assert.True(game.Active(item));
            game.NoErrors();
        }

        [Fact]
        public void DiscoverShowsTheSettingsAndFillsItsRows()
        {
            using var game = OnDiscover();
            const string setting = S + "/panel_setting";
            // Opening Discover also shows the settings panel and hides the album panel.
            Assert.True(game.Active(setting));
            Assert.False(game.Active(S + "/panel_Normal"));
            Assert.Equal("btn_Discover_on", game.Get<Image>(S + "/tapBar_bottom/btn_Discover").sprite.name);
            Assert.Equal("btn_Album_off", game.Get<Image>(S + "/tapBar_bottom/btn_Album").sprite.name);
            // Vibration starts on, and the vibration and music indicators both show the on sprite.
            Assert.True(Setting_panel.Vibration);
            Assert.Equal(new[] { "setting_on", "setting_on" }, new[] { "img_Vibration", "img_Music" }.Select(i => game.Get<Image>(setting + "/" + i).sprite.name));
            Assert.Single(Children(game, Discover + "/Puzzle/scroll_Puzzles/Viewport/Content"));
            Assert.Equal(3, Children(game, Activity).Length);
            Assert.Equal(2, Children(game, Discover + "/item_FeaturedAlbum(Clone)#1/scroll_Featured/Viewport/Content").Length);

            // The call command invokes the method by name on the settings object. Each call flips
            // the static flag, the PlayerPrefs value and the sprite together.
            game.Run("call " + setting + " Vibrations");
            Assert.False(Setting_panel.Vibration);
            Assert.Equal(0, PlayerPrefs.GetInt("Vibration"));
            Assert.Equal("setting_off", game.Get<Image>(setting + "/img_Vibration").sprite.name);
            // A second Vibrations call turns vibration back on. Audio then stores IsAudioOn as 0
            // and stops the music source on GlobalControl.
            game.Run("call " + setting + " Vibrations", "call " + setting + " Audio");
            Assert.True(Setting_panel.Vibration);
            Assert.Equal(1, PlayerPrefs.GetInt("Vibration"));
            Assert.Equal(0, PlayerPrefs.GetInt("IsAudioOn"));
            Assert.False(game.Get<AudioSource>("GlobalControl").isPlaying);
            Assert.Equal("setting_off", game.Get<Image>(setting + "/img_Music").sprite.name);
            game.NoErrors();
        }

        [Theory]
        [InlineData(Discover + "/Puzzle/btn_viewAll", "node_puzzle", 1)]
        [InlineData(Discover + "/ActivityAlbum/btn_viewAll", "node_activityAlbum", 3)]
        [InlineData(Discover + "/item_FeaturedAlbum(Clone)#0/btn_viewAll", "node_featured", 2)]
        public void ViewAllOpensTheRowAloneAndGoBackReturns(string button, string node, int items)
        {
            using var game = OnDiscover();
            game.Run("click " + button, "frames 10");
            Assert.False(game.Active(S + "/panel_setting"));
            // Each row opens alone with as many tiles as it had in Discover: one puzzle, three
            // activity pictures or two featured pictures.
            Assert.Equal(items, Children(game, Alone + "/" + node + "/Viewport/Content").Length);
            game.Run($"click {Alone}/{node}/btn_GoBack", "frames 5");
            Assert.False(game.Active(Alone));
            Assert.True(game.Active(S + "/panel_Normal"));
            game.NoErrors();
        }

        /// <summary>
        /// Builds a history record marked 100% with a fresh storage time, serialised by LitJson and
        /// saved under the picture name. The puzzle card then reads it as a completed piece.
        /// </summary>
        static void SaveCompleted(string name, string folder)
        {
            var record = new HistoricalObject("Puzzles", name, folder, false, false, false);
            record.SetColoringProgress("100%");
            record.UpdateStorageTime();
            GlobalControl.Instance.SaveHistoricalObject(name, JsonMapper.ToJson(record));
        }

        [Theory]
        [InlineData(4, true)]
        [InlineData(3, false)]
        public void APuzzleBindsItsPiecesAndShowsTheCompletionPictureOnceAllAreDone(int done, bool completion)
        {
            using var game = new Game();
            // Saves puzzle1_01 up to puzzle1_0done. All four pieces must be done before the
            // completion picture and the card's click listener appear.
            for (int i = 1; i <= done; i++) SaveCompleted("puzzle1_0" + i, "puzzles/puzzle1");
            game.Run("click " + S + "/tapBar_bottom/btn_Discover", "frames 30");
            var card = Children(game, Discover + "/Puzzle/scroll_Puzzles/Viewport/Content").Single();
            for (int i = 0; i < 4; i++) Assert.Equal("1024x1024", Texture(card, $"mask/piece{i}/mask/rawImg_lineDraft"));
            Assert.Equal(completion ? "1024x1024" : "none", Texture(card, "mask/rawImg_completionDiagram"));
            Assert.Equal(completion, On(card, "mask/rawImg_completionDiagram"));
            Assert.Equal(completion ? 1 : 0, card.GetComponent<Button>().onClick.ListenerCount);
            Assert.False(On(card, "mask/node_loading"));
            game.NoErrors();
        }

        [Fact]
        public void OnlyTheHistoryTabReturnsHistoryTilesToThePoolSoAnotherTabKeepsItsPuzzlePieces()
        {
            using var game = new Game(prepare: Works.Save(("puzzle1_01", "100%", 1, new[] { 0, 1, 2 })));
            string piece = Discover + "/Puzzle/scroll_Puzzles/Viewport/Content/item_Puzzle(Clone)/mask/piece0";
            // Opening Discover twice must leave the puzzle pieces bound: the draft is kept and the
            // piece has a single listener.
            game.Run("click " + S + "/tapBar_bottom/btn_Discover", "frames 30", "click " + S + "/tapBar_bottom/btn_Discover", "frames 30");
            Assert.Equal("1024x1024", Texture(game.Find(piece).transform, "mask/rawImg_lineDraft"));
            Assert.Equal(1, game.Get<Button>(piece).onClick.ListenerCount);
            game.NoErrors();

            game.Run("click " + S + "/tapBar_bottom/btn_HistoricalAlbum", "frames 30", "click " + Works.History + "/tapBar/btn_showCompletedScroll", "frames 20");
            Assert.Single(Children(game, Works.History + "/scroll_Completed/Viewport/Content"));
            game.Run("click " + S + "/tapBar_bottom/btn_Album", "frames 5");
            // Switching from the history tab to Album empties the completed scroll, because its
            // tiles go back to the pool.
            Assert.Empty(Children(game, Works.History + "/scroll_Completed/Viewport/Content"));
        }

        [Fact]
        public void TheActivityPuzzleOpensOnePieceOnATapEachDay()
        {
            using var game = OnDiscover();
            const string puzzle = Discover + "/ActivityPuzzle/item_Puzzle";
            Assert.Equal("限免拼图（1.1-12.31）", game.Text(Discover + "/ActivityPuzzle/description"));
            Assert.True(game.Active(puzzle + "/mask/node_receive"));
            Assert.All(Enumerable.Range(0, 4), i => Assert.True(game.Active($"{puzzle}/mask/piece{i}/node_puzzle")));

            // A tap claims the day's piece: node_receive hides, only piece 0 drops its node_puzzle
            // cover, and the card loses its listener.
            game.Run("click " + puzzle, "frames 30");
            Assert.False(game.Active(puzzle + "/mask/node_receive"));
            Assert.Equal(new[] { false, true, true, true }, Enumerable.Range(0, 4).Select(i => game.Active($"{puzzle}/mask/piece{i}/node_puzzle")));
            // The record key joins the activity's start and end dates with ToShortDateString, so
            // the key follows the current culture's date format.
            Assert.EndsWith(",True,0", PlayerPrefs.GetString("ActivityPuzzlesData_" + new DateTime(2025, 1, 1).ToShortDateString() + "-" + new DateTime(2036, 1, 1).ToShortDateString()));
            Assert.Equal(0, game.Get<Button>(puzzle).onClick.ListenerCount);

            // Tapping the unlocked piece opens its picture as the current game item.
            game.Run("click " + puzzle + "/mask/piece0", "frames 30");
            Assert.Equal("daily_01", ((TextureItem)GlobalControl.Instance.GetCurrentGameTextureItem()).textureInfoName);
            game.NoErrors();
        }

        [Fact]
        public void TheActivityAlbumPutsTodaysFreePictureFirstAndATapClaimsIt()
        {
            using var game = OnDiscover();
            var album = GlobalControl.Instance.GetAlbumDict()["ActivityAlbum"];
            Assert.Equal(new[] { "event_today", "event_past", "event_future" }, album.List_ActivityAlbumTextureInfoName);
            var tiles = Children(game, Activity);
            // Today's free picture is the tile at (492.5, 0), enlarged to 925 by 925.
            int today = Array.FindIndex(tiles, t => Pos(t) == new Vector2(492.5f, 0));
            Assert.Equal(new Vector2(925, 925), ((RectTransform)tiles[today]).sizeDelta);
            Assert.True(On(tiles[today], "node_eventDate/node_today") && On(tiles[today], "node_eventDate/node_receive"));

            string tile = Activity + "/item_Texture(Clone)#" + today;
            // The first tap only claims the picture: it stores today's flag, hides node_receive,
            // logs free_amount and leaves no current game item.
            game.Run("click " + tile, "frames 2");
            Assert.Equal(1, PlayerPrefs.GetInt("ActivityAlbumData_" + DateTime.Now.ToShortDateString()));
            Assert.False(On(tiles[today], "node_eventDate/node_receive"));
            Assert.Contains("event free_amount " + DateTime.Now.ToShortDateString(), Umeng.Analytics.Calls);
            Assert.Null(GlobalControl.Instance.GetCurrentGameTextureItem());

            // Only the second tap opens today's picture.
            game.Run("click " + tile, "frames 30");
            Assert.Equal("event_today", ((TextureItem)GlobalControl.Instance.GetCurrentGameTextureItem()).textureInfoName);
            game.NoErrors();
        }

        [Theory]
        [InlineData("event_past", "1.1", false, true)]
        [InlineData("event_future", "12.31", true, false)]
        public void AnActivityPictureBeforeOrAfterItsFreeDayShowsItsDate(string name, string date, bool locked, bool opens)
        {
            using var game = OnDiscover();
            var album = GlobalControl.Instance.GetAlbumDict()["ActivityAlbum"];
            var item = album.Dict_ActivityAlbumTextureItem[name];
            var tiles = Children(game, Activity);
            // The tile is found by the anchored position that its activity texture item records.
            int i = Array.FindIndex(tiles, t => Pos(t) == item.ActivityAlbumAnchoredPosition);
            Assert.Equal(date, tiles[i].Find("node_eventDate/node_date").GetComponentInChildren<Text>().text);
            // The past picture shows its date unlocked and opens. The future picture shows its
            // date locked and does not open.
            Assert.Equal(locked, On(tiles[i], "node_eventDate/node_date/node_lock"));
            game.Run($"click {Activity}/item_Texture(Clone)#{i}", "frames 30");
            Assert.Equal(opens, GlobalControl.Instance.GetCurrentGameTextureItem() == item);
            game.NoErrors();
        }

        [Fact]
        public void TheTopBarShowsTheCountsOpensTheDialogsAndSwitchesTheMusicForGood()
        {
            using var game = new Game();
            const string bar = S + "/tapBar_top";
            Assert.Equal("0", game.Text(bar + "/diamond"));
            Assert.Equal("3", game.Text(bar + "/promptProps"));
            // A click on either count opens its dialog in the TipsPanel.
            game.Run("click " + bar + "/diamond");
            Assert.True(game.Active("Canvas/TipsPanel/node_addDiamonds"));
            game.Run("click " + bar + "/promptProps");
            Assert.True(game.Active("Canvas/TipsPanel/node_addProps"));

            var music = game.Get<AudioSource>("GlobalControl");
            Assert.True(music.isPlaying && music.loop);
            // Turning the music off swaps the button sprite and stops the looping GlobalControl
            // source.
            game.Run("click " + bar + "/btn_Audio");
            Assert.False(music.isPlaying);
            Assert.Equal("btn_Audio_off", game.Get<Image>(bar + "/btn_Audio").sprite.name);

            // After a restart the music stays off and the button still shows off, so the choice
            // outlives the scene. One click turns it back on.
            Restart(game);
            music = game.Get<AudioSource>("GlobalControl");
            Assert.False(music.isPlaying);
            Assert.Equal("btn_Audio_off", game.Get<Image>(bar + "/btn_Audio").sprite.name);
            game.Run("click " + bar + "/btn_Audio");
            Assert.True(music.isPlaying);
            Assert.Equal("btn_Audio_on", game.Get<Image>(bar + "/btn_Audio").sprite.name);
            game.NoErrors();
        }

        [Theory]
        [InlineData(60, true)]
        [InlineData(1, false)]
        public void TheBackKeyQuitsFromTheSelectionScreenButNotWhileLoading(int frames, bool quits)
        {
            using var game = new Game(start: false);
            // Start runs the given number of frames. One frame leaves the LoadingPanel up, and the
            // back key is then ignored.
            game.Start(frames);
            game.Run("key escape");
            Assert.Equal(quits, World.QuitRequested);
            Assert.Equal(!quits, game.Active("Canvas/LoadingPanel"));
        }
    }
}
