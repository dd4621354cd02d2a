using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DigitalColoring.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartBuildsTheSelectionScreenFromTheAlbumConfig()
        {
            using var game = new Game();
            Assert.Contains(Umeng.Analytics.Calls, c => c.StartsWith("start "));
            Assert.False(game.Active("Canvas/LoadingPanel"));
            var buttons = game.Find(Game.Selection + "/panel_Normal/btn_Scroll/Viewport/Content").transform;
            Assert.Equal(new[] { "Garden", "Ocean" }, buttons.Cast<Transform>().Select(b => b.Find("text_AlbumName").GetComponent<Text>().text).ToArray());
            // Each banner page has its own mark, so both counts are 5.
            Assert.Equal(5, game.Find(Game.Selection + "/scroll_Banner/Viewport/Content").transform.childCount);
            Assert.Equal(5, game.Find(Game.Selection + "/scroll_Banner/markcontent").transform.childCount);
            game.NoErrors();
        }

        [Fact]
        public void WithoutTheContentServerTheStartReportsTheAlbumConfigFailureOnceAndHidesTheLoading()
        {
            using var game = new Game(start: false);
            // This points the content root at a folder that does not exist, so the album config
            // cannot load.
            System.Environment.SetEnvironmentVariable("CONTENT_ROOT", game.DataPath + "/none");
            game.Start(90);
            Assert.False(game.Active("Canvas/LoadingPanel"));
            Assert.Empty(GlobalControl.Instance.GetAlbumDict());
            // The failure must be logged once, not once per retry.
            Assert.Single(UnityEngine.Debug.Errors);
        }
    }
}
