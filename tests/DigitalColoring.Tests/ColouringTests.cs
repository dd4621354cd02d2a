/*
 * Drives the whole game through the Game harness to check the colouring screen from a player's
 * side. Helpers build scene paths to click, tap, pinch or drag the board at screen points, and
 * read back what the board shows, the label and colour-button lists, texts and saved files. Each
 * theory opens a Garden picture, acts, then asserts on the scene, the history and thumbnail files
 * and the recorded platform calls, and most end by checking that no error was logged. Shown and At
 * branch on the current item, because vector pictures paint mesh geometries while the others paint
 * texture pixels. The last two tests build TextureInfo straight from JSON records to check region
 * numbering and geometry matching without any UI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DigitalColoring.Tests
{
    /// <summary>
    /// The colouring screen, on Garden's plain (garden_01), colourful (garden_02) and
    /// pure-vector (garden_03) pictures, then the rules they rest on.
    /// </summary>
    public class ColouringTests
    {
        /// <summary>
        /// There are two paths to the board. Board, under Canvas, is where taps, pinches and drags
        /// land, and its RectTransform holds zoom and pan. UI is the game panel under
        /// GamePanelCanvas, which holds the labels, buttons, texts and a second ColoringBoard whose
        /// scale the pinch test expects to follow Board's.
        /// </summary>
        const string Board = "Canvas/GamePanel(Clone)/mask_ColoringBoard/ColoringBoard", UI = "GamePanelCanvas/GamePanel";
        const string Remaining = UI + "/img_RemainingPartBg/text_RemaingPart", Progress = UI + "/img_ColoringProgressBg/text_ColoringProgress";
        /// <summary>
        /// The colour that the prompt layer, or the vector mesh, gives to still-uncoloured regions
        /// of the selected colour.
        /// </summary>
        static readonly Color32 Grey = new Color32(100, 100, 100, 255);

        // The 1024 board is centred on the 1080x1920 screen: pixel (x, y) is at screen (x + 28, y + 448).
        // Label centres in colouring order: garden_01 and garden_03 share a layout (colours 1 1 2 2 3).
        static string[] Points(string name) => name == "garden_02"
            ? new[] { "540 1272", "540 598", "328 872", "752 872" }
            : new[] { "340 1210", "790 1210", "540 910", "740 660", "340 660" };
        /// <summary>
        /// These are part ids in the same order as Points, so Points(name)[i] is the label centre
        /// of part Parts(name)[i]. For example, garden_01's third point 540 910 is pixel (512,462),
        /// which is part 2, of colour 2.
        /// </summary>
        static int[] Parts(string name) => name == "garden_02" ? new[] { 0, 3, 1, 2 } : new[] { 0, 1, 2, 4, 3 };

        /// <summary>
        /// Looks the picture up in the running GlobalControl's Garden album, so a Game must exist
        /// first.
        /// </summary>
        static TextureItem Item(string name) => GlobalControl.Instance.GetAlbumDict()["Garden"].Dict_TextureItem[name];
        /// <summary>
        /// Reads the private textureItemGameObject field by reflection to reach the album tile that
        /// the player clicks.
        /// </summary>
        static GameObject Tile(string name) => (GameObject)typeof(TextureItem).GetField("textureItemGameObject", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Item(name));

        /// <summary>
        /// Starts a fresh game, clicks the tile and runs 30 frames, which the first test shows is
        /// enough for the loading panel to close. The prepare callback goes to Game before the
        /// click and gets the data folder path, so tests can seed cache, history or PlayerPrefs.
        /// </summary>
        static Game Open(string name, Action<string> prepare = null)
        {
            var game = new Game(prepare: prepare);
            Click(game, Tile(name));
            game.Run("frames 30");
            return game;
        }

        /// <summary>The player's click on an object among same-named siblings (NAME#N path parts).</summary>
        static void Click(Game game, GameObject go)
        {
            // Walks up to the root, prefixing NAME#N for each object, where N is its index among
            // its parent's children of the same name; the root part has no index. So a root Canvas
            // with one child Panel gives Canvas/Panel#0, and Substring(1) drops the leading slash.
            string path = "";
            for (var t = go.transform; t != null; t = t.parent)
                path = "/" + t.gameObject.name + (t.parent == null ? "" : "#" + t.parent.Cast<Transform>().Where(c => c.gameObject.name == t.gameObject.name).ToList().IndexOf(t)) + path;
            game.Run("click " + path.Substring(1));
        }

        /// <summary>
        /// Picks the button whose text_ColorId shows the given number; First throws if no button
        /// shows it.
        /// </summary>
        static void ClickColour(Game game, string id) => Click(game, ColourButtons(game).First(b => b.Find("text_ColorId").GetComponent<Text>().text == id).gameObject);
        static List<Transform> ColourButtons(Game game) => game.Find(UI + "/scroll_ColorBtn/Viewport/Content").transform.Cast<Transform>().ToList();
        /// <summary>
        /// One label per uncoloured region; a coloured region's label goes away, so after one tap
        /// the count is Points.Length - 1.
        /// </summary>
        static List<Transform> Labels(Game game) => game.Find(UI + "/mask_ColoringBoard/ColoringBoard/container_text_Digital").transform.Cast<Transform>().ToList();
        /// <summary>
        /// Each point is a screen position "x y", sent as one tap command on Board.
        /// </summary>
        static void Tap(Game game, params string[] points) { foreach (var p in points) game.Run("tap " + Board + " " + p); }
        static RectTransform BoardRect(Game game) => (RectTransform)game.Find(Board).transform;
        /// <summary>
        /// Both coordinates are compared to 2 decimal places.
        /// </summary>
        static void Near(float x, float y, Vector2 v) { Assert.Equal(x, v.x, 2); Assert.Equal(y, v.y, 2); }
        /// <summary>
        /// Indexes the current picture's PartsList, so id here is a list position.
        /// </summary>
        static Part Part(int id) => ((TextureItem)GlobalControl.Instance.GetCurrentGameTextureItem()).textureInfo.PartsList[id];

        /// <summary>What the board shows: the raster layer's pixels, or the vector shapes' colours.</summary>
        static Color32[] Shown(Game game, string layer = null)
        {
            // A vector board is the line-draft mesh's colours, one per geometry. Otherwise it is
            // the named raw image's pixels, by default the colourful or plain colouring layer,
            // 1024 per row as At indexes them.
            var item = (TextureItem)GlobalControl.Instance.GetCurrentGameTextureItem();
            if (item.isPureVector) return game.Get<MeshFilter>(Board + "/container_MeshFilter_LineDraft/meshFilter_LineDraft").mesh.colors.Select(c => (Color32)c).ToArray();
            return ((Texture2D)game.Get<RawImage>(Board + "/" + (layer ?? (item.isColorful ? "rawImg_ColorfulColoring" : "rawImg_Coloring"))).texture).GetPixels32();
        }
        /// <summary>The colour of a part's own place on the board (its label centre, or its shape).</summary>
        static Color32 At(Game game, int id, string layer = null)
        {
            Part p = Part(id);
            var shown = Shown(game, layer);
            // A vector part is read by its GeomIndex in the mesh colours. A raster part is read at
            // its CenterPoint pixel, y*1024+x, so centre (312,762) reads index 780600.
            return ((TextureItem)GlobalControl.Instance.GetCurrentGameTextureItem()).isPureVector ? shown[p.GeomIndex] : shown[p.CenterPoint.y * 1024 + p.CenterPoint.x];
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text, the file-name form the tests expect for cache and
        /// history files.
        /// </summary>
        static string Md5(string s) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
        /// <summary>
        /// History and thumbnails live in DataPath/Historical/&lt;kind&gt; under the MD5 of their
        /// own forward-slash path; kind is Json or Picture here.
        /// </summary>
        static string Saved(Game game, string kind, string name) => Path.Combine(game.DataPath, "Historical", kind, Md5($"{game.DataPath}/Historical/{kind}/{name}"));

        [Theory]
        [InlineData("garden_01", "1 1 2 3 2", 312, 762)]
        [InlineData("garden_02", "1 2 3 1", 512, 824)]
        [InlineData("garden_03", "1 1 2 3 2", 312, 762)]
        public void ATileOpensThePictureWithSortedColoursOneLabelPerRegionAndTheLowestColourSelected(string name, string labels, int x, int y)
        {
            // The label order is list order. The x,y pair is part 0's centre pixel, which the
            // first label is anchored at; for garden_01, (312,762) plus (28,448) is the tap point
            // 340 1210.
            using var game = new Game();
            Click(game, Tile(name));
            // The loading panel shows as soon as the tile is clicked and is gone 30 frames later.
            Assert.True(game.Active("Canvas/LoadingPanel"));
            game.Run("frames 30");
            Assert.False(game.Active("Canvas/LoadingPanel"));
            // The picture's zip is cached under the MD5 of its download address.
            Assert.True(File.Exists(Path.Combine(game.DataPath, "Cache", Md5($"https://coloring-assets.example/V2/TextureInfoFolder_v4/garden/Json/{name}.zip"))));
            Assert.Equal(labels, string.Join(" ", Labels(game).Select(l => l.GetComponent<Text>().text)));
            Assert.Equal(new Vector2(x, y), ((RectTransform)Labels(game)[0]).anchoredPosition);
            var buttons = ColourButtons(game);
            Assert.Equal(new[] { "1", "2", "3" }, buttons.Select(b => b.Find("text_ColorId").GetComponent<Text>().text));
            // The lowest colour, 1, is preselected: it is marked and grown to 1.3 times.
            Assert.True(buttons[0].Find("node_Selected").gameObject.activeSelf);
            Assert.Equal(new Vector3(1.3f, 1.3f, 1.3f), buttons[0].localScale);
            // Remaining counts regions of the selected colour, and colour 1 has two in each
            // picture.
            Assert.Equal("2", game.Text(Remaining));
            Assert.Equal("0%", game.Text(Progress));
            Assert.True(game.Active(UI + "/panel_Help"));
            game.NoErrors();
        }

        [Theory]
        [InlineData("garden_01")]
        [InlineData("garden_02")]
        [InlineData("garden_03")]
        public void APictureWhoseDataFailsToDownloadReportsItOnceAndHidesTheLoading(string name)
        {
            // Built unstarted so that the content root can be redirected before game.Start.
            using var game = new Game(start: false);
            string content = UnityEngine.Networking.UnityWebRequest.ContentRoot, root = Path.Combine(game.DataPath, "server");
            // Copies every server file except this picture's zip into a folder under the data
            // path, keeping relative paths, so only that one download fails.
            foreach (string f in Directory.GetFiles(content, "*", SearchOption.AllDirectories).Where(f => Path.GetFileName(f) != name + ".zip"))
                File.Copy(f, Path.Combine(Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, Path.GetRelativePath(content, f)))).FullName, Path.GetFileName(f)));
            Environment.SetEnvironmentVariable("CONTENT_ROOT", root);
            game.Start();
            Click(game, Tile(name));
            game.Run("frames 30");
            Assert.False(game.Active("Canvas/LoadingPanel"));
            Assert.Single(UnityEngine.Debug.Errors);
        }

        [Fact]
        public void ThePlainPictureIsReadFromTheCacheCopyOnceCached()
        {
            // A one-part picture whose only ColorId is 4, unlike the server data, so a single
            // label 4 proves that the cached copy was read instead of the download.
            string json = "{\"Name\":\"garden_01\",\"TexWidth\":1024,\"TexHeight\":1024,\"PartsList\":[{\"PartId\":0,\"MaxR\":60,\"CenterPoint\":{\"x\":1,\"y\":1},\"ColorId\":4,"
                + "\"PartColor\":{\"r\":1,\"g\":2,\"b\":3,\"a\":255},\"PartStartPoint\":{\"x\":0,\"y\":0},\"PartWidth\":8,\"PartHeight\":1,\"PosXMin\":0,\"PosXMax\":8,\"PosYMin\":0,\"PosYMax\":1,\"Base64Str\":\"/w==\"}]}";
            // Written in prepare, before the tile is clicked, under the cache name for the
            // picture's address.
            using var game = Open("garden_01", dir => File.WriteAllText(Path.Combine(Directory.CreateDirectory(dir + "/Cache").FullName,
                Md5("https://coloring-assets.example/V2/TextureInfoFolder_v4/garden/Json/garden_01.zip")), json));
            Assert.Equal(new[] { "4" }, Labels(game).Select(l => l.GetComponent<Text>().text));
            Assert.Single(ColourButtons(game));
            game.NoErrors();
        }

        [Theory]
        [InlineData("garden_01")]
        [InlineData("garden_03")]
        public void SelectingAColourGrowsItsButtonAndHighlightsItsRegions(string name)
        {
            using var game = Open(name);
            // Raster pictures show the highlight on the separate rawImg_Prompt layer; for vector
            // ones a null layer keeps Shown's mesh.
            string layer = Item(name).isPureVector ? null : "rawImg_Prompt";
            Assert.Equal(Grey, At(game, 0, layer));
            ClickColour(game, "2");
            var buttons = ColourButtons(game);
            Assert.Equal(Vector3.one, buttons[0].localScale);
            Assert.False(buttons[0].Find("node_Selected").gameObject.activeSelf);
            Assert.Equal(new Vector3(1.3f, 1.3f, 1.3f), buttons[1].localScale);
            Assert.True(buttons[1].Find("node_Selected").gameObject.activeSelf);
            // Colour 2's regions are parts 2 and 4; they turn grey and part 0 no longer is. Colour
            // 2 also has two regions, so Remaining stays 2.
            Assert.Equal(new[] { Grey, Grey }, new[] { At(game, 2, layer), At(game, 4, layer) });
            Assert.NotEqual(Grey, At(game, 0, layer));
            Assert.Equal("2", game.Text(Remaining));
            game.NoErrors();
        }

        [Theory]
        [InlineData("garden_01", "20%")]
        [InlineData("garden_02", "25%")]
        [InlineData("garden_03", "20%")]
        public void TappingARegionOfTheSelectedNumberColoursExactlyThatRegion(string name, string progress)
        {
            using var game = Open(name);
            int first = Parts(name)[0];
            var before = Shown(game);
            // Points[2] is a colour-2 region (part 2, or part 1 in garden_02), so tapping it while
            // colour 1 is selected changes no pixel and no progress.
            Tap(game, Points(name)[2]);
            Assert.Equal(before, Shown(game));
            Assert.Equal("0%", game.Text(Progress));

            Tap(game, Points(name)[0]);
            Color32 colour = Part(first).PartColor;
            Assert.Equal(colour, At(game, first));
            // Exactly that region is painted: as many pixels of its colour as the part's
            // PixelsVectors holds, or one geometry for a vector picture.
            int painted = Shown(game).Count(c => c.Equals(colour));
            Assert.Equal(Item(name).isPureVector ? 1 : Part(first).PixelsVectors.Count, painted);
            // Progress is one region out of all of them: 1/5 = 20% for five regions, and 1/4 = 25%
            // for garden_02's four; the bar's fillAmount is the same fraction, e.g. 0.2.
            Assert.Equal(progress, game.Text(Progress));
            Assert.Equal(float.Parse(progress.TrimEnd('%')) / 100, game.Get<Image>(UI + "/img_ColoringProgressBg/img_ColoringProgress").fillAmount, 3);
            Assert.Equal("1", game.Text(Remaining));
            Assert.Equal(Points(name).Length - 1, Labels(game).Count);
            game.NoErrors();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AFinishedColourLeavesTheNextIsChosenAndThePhoneVibratesWhenVibrationIsOn(bool vibration)
        {
            // Vibration is on unless the Vibration pref is set to 0 before the picture opens.
            using var game = Open("garden_01", vibration ? null : _ => PlayerPrefs.SetInt("Vibration", 0));
            // Both points are colour-1 regions, so colour 1 is finished and its button removed,
            // and colour 2, with two regions, is selected.
            Tap(game, Points("garden_01").Take(2).ToArray());
            var buttons = ColourButtons(game);
            Assert.Equal(new[] { "2", "3" }, buttons.Select(b => b.Find("text_ColorId").GetComponent<Text>().text));
            Assert.True(buttons[0].Find("node_Selected").gameObject.activeSelf);
            Assert.Equal("2", game.Text(Remaining));
            // A single Vibration call reaches the Android bridge only when the setting is on.
            Assert.Equal(vibration ? new[] { "Vibration" } : new string[0], AndroidJavaObject.Calls);
            game.NoErrors();
        }

        [Fact]
        public void AHintSpendsOneAndZoomsTheBoardOntoAnUncolouredRegionOfTheSelectedColour()
        {
            using var game = Open("garden_01");
            // The 40 frames let the zoom finish.
            game.Run("click " + UI + "/btn_FindPart", "frames 40");
            // The count drops from three to two and the button's text shows it.
            Assert.Equal(2, GlobalControl.Instance.GetNumberOfProps());
            Assert.Equal("2", game.Text(UI + "/btn_FindPart/img_NumberOfPromptsBg/text_NumberOfPrompts"));
            // The last uncoloured region of colour 1 (300x300, centre 762,762) fills 80% of the screen height.
            float scale = 1920 * 0.8f / 300;
            // scale = 1536/300 = 5.12. The centre (762,762) lies 250 from the board centre 512 in
            // each axis, so the board shifts by -250*5.12 = -1280 to put it under the screen
            // centre. The tap at 540 960 then colours part 1.
            Assert.Equal(scale, BoardRect(game).localScale.x, 3);
            Near(-250 * scale, -250 * scale, BoardRect(game).anchoredPosition);
            Tap(game, "540 960");
            Assert.Equal(Part(1).PartColor, At(game, 1));
            // Spending a hint is reported to analytics.
            Assert.Contains("event point_amount", Umeng.Analytics.Calls);
            game.NoErrors();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WithNoHintsLeftTheAddHintsDialogOpensExceptOnTheFirstDay(bool firstDay)
        {
            using var game = Open("garden_01");
            // Takes the hints from three to zero.
            GlobalControl.Instance.UpdateNumberOfProps(-3);
            // A first-launch date two days back makes today not the first day.
            if (!firstDay) PlayerPrefs.SetString("ApplicationFirstLaunchDate", DateTime.Now.AddDays(-2).ToString());
            game.Run("click " + UI + "/btn_FindPart", "frames 40");
            // The dialog opens only after the first day. Either way the count stays at zero and
            // the board is not zoomed.
            Assert.Equal(!firstDay, game.Active("Canvas/TipsPanel/node_addProps"));
            Assert.Equal(0, GlobalControl.Instance.GetNumberOfProps());
            Assert.Equal(Vector3.one, BoardRect(game).localScale);
            game.NoErrors();
        }

        [Fact]
        public void APinchZoomsAboutTheFingersMidpointAndADragPans()
        {
            using var game = Open("garden_01");
            // With fingers at 690 and 890 on row 1210 and amount 200, the scale becomes 3. Their
            // midpoint 790 1210 is pixel (762,762), 250 from the board centre in each axis, so
            // holding it in place shifts the board by -250*(3-1) = -500.
            game.Run("pinch " + Board + " 690 1210 890 1210 200");
            Assert.Equal(3f, BoardRect(game).localScale.x, 3);
            // Region 1's centre (762,762) stays under the fingers' midpoint.
            Near(-500, -500, BoardRect(game).anchoredPosition);
            // The board under UI follows Board's scale.
            Assert.Equal(BoardRect(game).localScale, game.Find(UI + "/mask_ColoringBoard/ColoringBoard").transform.localScale);
            // The midpoint still lies on part 1, so the tap colours it.
            Tap(game, "790 1210");
            Assert.Equal(Part(1).PartColor, At(game, 1));
            // The drag moves 300 right and 60 by y, which takes -500,-500 to -200,-560.
            game.Run("drag " + Board + " 540 960 840 900");
            Near(-200, -560, BoardRect(game).anchoredPosition);
            Assert.Equal("20%", game.Text(Progress));
            game.NoErrors();
        }

        [Theory]
        [InlineData(3000, -20000, 15, -7168)]
        [InlineData(-100, 300, 1, 0)]
        [InlineData(200, 3000, 3, 1024)]
        public void ZoomStaysBetween1And15AndPanWithinTheZoomedBoard(float pinch, float drag, float scale, float x)
        {
            // Scale is clamped to 1..15, and x pan to ±1024*(scale-1)/2: 7168 at 15, so a 20000
            // drag stops at -7168; 0 at 1; 1024 at 3. The midpoint 540 960 is the board centre, so
            // the pinch alone moves nothing, and 0% shows that no tap coloured a region.
            using var game = Open("garden_01");
            game.Run("pinch " + Board + " 440 960 640 960 " + pinch, "drag " + Board + $" 540 960 {540 + drag} 960");
            Assert.Equal(scale, BoardRect(game).localScale.x, 3);
            Assert.Equal(x, BoardRect(game).anchoredPosition.x, 2);
            Assert.Equal("0%", game.Text(Progress));
            game.NoErrors();
        }

        [Theory]
        [InlineData("garden_01", "20%")]
        [InlineData("garden_02", "25%")]
        [InlineData("garden_03", "20%")]
        public void BackSavesHistoryAndAHalfSizeThumbnailAndReopeningReplaysIt(string name, string progress)
        {
            using var game = Open(name);
            int first = Parts(name)[0];
            Tap(game, Points(name)[0]);
            // Escape leaves the picture; 30 frames later the selection screen is shown and the
            // game panel hidden.
            game.Run("key escape", "frames 30");
            Assert.Equal(1, game.Get<CanvasGroup>(Game.Selection).alpha);
            Assert.Equal(0, game.Get<CanvasGroup>("Canvas/GamePanel(Clone)").alpha);
            // The history holds the progress text and the coloured part ids in order.
            var history = LitJson.JsonMapper.ToObject(File.ReadAllText(Saved(game, "Json", name)));
            Assert.Equal(progress, (string)history["ColoringProgress"]);
            Assert.Equal(first, (int)history["List_HistoricalColoring"][0]);
            // The 1x1 size is replaced by that of the decoded image.
            var thumb = new Texture2D(1, 1);
            thumb.LoadImage(File.ReadAllBytes(Saved(game, "Picture", name)));
            Assert.Equal((512, 512), (thumb.width, thumb.height));
            // The plain board is saved as it is (region 0's centre 312,762 halved); the others are
            // read from the screen, blank white here.
            Color32 expected = name == "garden_01" ? Item(name).textureInfo.PartsList[0].PartColor : new Color32(255, 255, 255, 255);
            Assert.Equal(expected, (Color32)thumb.GetPixel(156, 381));

            // Reopening replays the history: the part is coloured again, progress is restored and
            // its label stays gone.
            Click(game, Tile(name));
            game.Run("frames 30");
            Assert.Equal(Part(first).PartColor, At(game, first));
            Assert.Equal(progress, game.Text(Progress));
            Assert.Equal(Points(name).Length - 1, Labels(game).Count);
            game.NoErrors();
        }

        [Fact]
        public void QuittingSavesThePictureAsBackDoes()
        {
            using var game = Open("garden_01");
            Tap(game, Points("garden_01")[0]);
            // Player.Run reads commands from the reader, and quit saves the history and thumbnail
            // as Back does.
            Player.Run(new StringReader("quit\n"), game.Output);
            Assert.Contains("\"List_HistoricalColoring\":[0]", File.ReadAllText(Saved(game, "Json", "garden_01")));
            Assert.True(File.Exists(Saved(game, "Picture", "garden_01")));
            // Quit also closes the tips panel, whose listener is only added once it has been shown.
            Assert.All(UnityEngine.Debug.Errors, e => Assert.Equal("unregistered:TipsPanelClose", e));
        }

        [Fact]
        public void ReplayingSavedHistoryDropsPartIdsThePictureDoesNotHave()
        {
            // Seeds a history that claims 40% with parts 99 and 2. Part 99 is not in garden_01, so
            // only part 2 is replayed and progress is recomputed as 1/5 = 20% rather than read
            // from the file.
            using var game = Open("garden_01", dir =>
            {
                string path = Directory.CreateDirectory(dir + "/Historical/Json").FullName;
                File.WriteAllText(Path.Combine(path, Md5(dir + "/Historical/Json/garden_01")), "{\"AlbumName\":\"Garden\",\"TextureInfoName\":\"garden_01\","
                    + "\"TextureInfoFolderName\":\"garden\",\"ColoringProgress\":\"40%\",\"NumberOfPrompts\":3,\"List_HistoricalColoring\":[99,2],\"IsLock\":true}");
            });
            Assert.Equal("20%", game.Text(Progress));
            Assert.Equal(Part(2).PartColor, At(game, 2));
            // Five labels less the replayed region.
            Assert.Equal(4, Labels(game).Count);
            game.Run("key escape", "frames 5");
            // Saving again keeps only the replayed id.
            Assert.Contains("\"List_HistoricalColoring\":[2]", File.ReadAllText(Saved(game, "Json", "garden_01")));
            game.NoErrors();
        }

        [Theory]
        [InlineData("garden_01", true)]
        [InlineData("garden_01", false)]
        [InlineData("garden_02", true)]
        [InlineData("garden_03", true)]
        [InlineData("garden_03", false)]
        public void ColouringTheLastRegionRecentresPlaysTheEffectAndReachesTheCompletedScreen(string name, bool firstTime)
        {
            // When firstTime is false, the IsTextureItemFirstDoneKey_<name> pref marks the picture
            // as finished before, so no video ad is expected.
            using var game = Open(name, dir => { if (!firstTime) PlayerPrefs.SetInt("IsTextureItemFirstDoneKey_" + name, 1); });
            var points = Points(name);
            // Taps every point but the last; the last region is reached through the hint.
            Tap(game, points.Take(points.Length - 1).ToArray());
            // The hint zooms onto the last region, which a tap at the screen centre then colours.
            game.Run("click " + UI + "/btn_FindPart", "frames 40");
            Assert.NotEqual(Vector3.one, BoardRect(game).localScale);
            Tap(game, "540 960");
            game.Run("frames 40");
            // 40 frames after the last tap, the board is back at scale 1 and the origin and the
            // completed effect is playing.
            Assert.True(BoardRect(game).localScale == Vector3.one && BoardRect(game).anchoredPosition == Vector2.zero);
            Assert.True(game.Get<ParticleSystem>(UI + "/effects_Completed/ effects").isPlaying);
            // After 80 more frames the effect is hidden and the completed panel replaces the game
            // panel.
            game.Run("frames 80");
            Assert.False(game.Active(UI + "/effects_Completed"));
            Assert.Equal(1, game.Get<CanvasGroup>("Canvas/CompletedPanel(Clone)").alpha);
            Assert.Equal(0, game.Get<CanvasGroup>("Canvas/GamePanel(Clone)").alpha);
            // The videoplaque ad is requested only the first time a picture is finished.
            Assert.Equal(firstTime, AdsManager.Calls.Contains("videoplaque"));
            Assert.Contains("\"ColoringProgress\":\"100%\"", File.ReadAllText(Saved(game, "Json", name)));
            Assert.Contains("event picture {picture_complete=" + name + "}", Umeng.Analytics.Calls);
            game.NoErrors();
        }

        // Rules: the part bit masks and the nearby-pixel search (20 pixels) find the tapped region,
        // raster through the parts' masks, vector through the recolour picture. Region 4 of colour 2
        // is a circle of radius 110 about pixel (712,212), in a 220x220 box from (602,102).
        [Theory]
        [InlineData("garden_01", "740 660", true)]
        [InlineData("garden_01", "633 553", false)]
        [InlineData("garden_01", "740 535", true)]
        [InlineData("garden_01", "740 525", false)]
        [InlineData("garden_03", "740 660", true)]
        [InlineData("garden_03", "633 553", false)]
        [InlineData("garden_03", "740 535", true)]
        [InlineData("garden_03", "740 525", false)]
        public void ATapFindsTheRegionUnderItOrWithin20Pixels(string name, string point, bool colours)
        {
            using var game = Open(name);
            // Colour 2 is selected so that region 4 is a valid target.
            ClickColour(game, "2");
            // The pixel is the point less (28,448). 740 660 is the circle centre. 633 553 is
            // (605,105): inside the box corner but about 151 from the centre, 41 beyond the edge.
            // 740 535 is (712,87): 125 from the centre, 15 outside, so it is within reach. 740 525
            // is (712,77): 25 outside, so it is too far.
            Tap(game, point);
            Assert.Equal(colours, At(game, 4).Equals(Part(4).PartColor));
            Assert.Equal(colours ? "20%" : "0%", game.Text(Progress));
            game.NoErrors();
        }

        /// <summary>
        /// One region record of a pure-vector picture: label point, colour, colour family, number
        /// size, and bounds 5..15 by 10..30 shared by every record.
        /// </summary>
        static string Record(string colour, string family, int size = 60) =>
            $"{{\"X\":10,\"Y\":20,\"color\":\"{colour}\",\"colorFamily\":\"{family}\",\"numberSize\":{size},\"XMin\":5,\"XMax\":15,\"YMin\":10,\"YMax\":30}}";

        [Fact]
        public void PureVectorRegionsAreNumberedByTheFirstAppearanceOfTheirColourFamily()
        {
            // Families are red, green, blue, red, blue, and the third record has numberSize 0.
            var info = new TextureInfo("v", "[" + string.Join(",", Record("#000001", "#FF0000"), Record("#000002", "#00FF00"),
                Record("#000003", "#0000FF", 0), Record("#000004", "#FF0000"), Record("#000005", "#0000FF")) + "]", "<svg/>", null, true);
            // The size-0 record makes no part, so the ids skip 2 yet keep their record positions.
            Assert.Equal(new[] { 0, 1, 3, 4 }, info.PartsList.Select(p => p.PartId));
            // Numbers follow the first appearance of each family: red 1, green 2, red again 1,
            // blue 3.
            Assert.Equal(new[] { 1, 2, 1, 3 }, info.PartsList.Select(p => p.ColorId));
            // ColorIndex is the record's own colour #000004, and PartColor is its family.
            Assert.Equal(new Color32(0, 0, 4, 255), info.PartsList[2].ColorIndex);
            Assert.Equal(new Color32(255, 0, 0, 255), info.PartsList[2].PartColor);
            // The box starts at (XMin, 1024 - YMax) = (5, 994) with size (15-5, 30-10) = (10, 20),
            // y measured against the 1024 height.
            Assert.Equal((5, 1024 - 30, 10, 20), (info.PartsList[0].PartStartPoint.x, info.PartsList[0].PartStartPoint.y, info.PartsList[0].PartWidth, info.PartsList[0].PartHeight));
        }

        [Fact]
        public void RepeatedShapeColoursAreShiftedToFreeColoursThatTheRegionsFind()
        {
            // The shape fills repeat #FF8C00 three times, while the records ask for five distinct
            // colours.
            string[] fills = { "#FF8C00", "#FE8C00", "#FF8C00", "#FF8C00", "#102030" };
            var info = new TextureInfo("v", "[" + string.Join(",", new[] { "#FF8C00", "#FE8C00", "#FF8B00", "#FE8B00", "#102030" }.Select(c => Record(c, c))) + "]", "<svg/>", null, true);
            // Five filled region geometries come first, then seven black ones: one filled and six
            // unfilled.
            var geometry = fills.Select(f => new VectorUtils.Geometry { Fill = new SolidFill(), Color = new Color32(Convert.ToByte(f.Substring(1, 2), 16), Convert.ToByte(f.Substring(3, 2), 16), Convert.ToByte(f.Substring(5, 2), 16), 255) })
                .Concat(Enumerable.Range(0, 7).Select(i => new VectorUtils.Geometry { Fill = i == 0 ? new SolidFill() : null, Color = Color.black })).ToList();
            info.SetSVGGeometry(geometry);
            // The repeats of #FF8C00 try #FE8C00 (taken), then #FF8B00; the next one #FF8B00 (taken), then #FE8B00.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, info.PartsList.Select(p => p.GeomIndex));
            // Each part holds the very geometry it was matched to.
            Assert.All(info.PartsList, p => Assert.Same(geometry[p.GeomIndex], p.Geom));
            // The matched region geometries are reset to white; the rest stay black.
            Assert.All(geometry.Take(5), g => Assert.Equal(Color.white, g.Color));
            Assert.All(geometry.Skip(5), g => Assert.Equal(Color.black, g.Color));
            Assert.Equal(new[] { 10, 2 }, info.List_PureVectorGeometrys.Select(l => l.Count));
        }
    }
}
