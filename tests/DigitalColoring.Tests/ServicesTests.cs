/*
 * Exercises services outside the selection flow: analytics events and lifecycle calls,
 * localization lookup, the help pager, the loading spinner and pool recycling. Tests that need
 * only a component use a Game created with start false and a bare GameObject. They rely on the
 * harness's Transform.Find creating missing children to build the hierarchy the component expects.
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
    public class ServicesTests
    {
        [Fact]
        public void EventsPauseResumeAndQuitReachTheAnalyticsLog()
        {
            using var game = new Game();
            GlobalControl.Instance.UMEvent("a");
            GlobalControl.Instance.UMEvent("b", "v");
            GlobalControl.Instance.UMEvent("c", new Dictionary<string, string> { { "k", "v" } });
            game.Run("pause", "resume");
            Player.Run(new StringReader("quit"), game.Output);
            // Skipping up to "event a" drops the calls made during start-up. The quit command fed
            // through Player.Run adds kill last.
            Assert.Equal(new[] { "event a", "event b v", "event c {k=v}", "pause", "resume", "kill" }, Umeng.Analytics.Calls.Skip(Umeng.Analytics.Calls.IndexOf("event a")));
            game.NoErrors();
        }

        [Theory]
        [InlineData("app_name", "数字填色")]
        [InlineData("loading", "加载中")]
        public void LocalizationReadsTheChineseColumn(string key, string text)
        {
            using var game = new Game();
            Assert.Equal(text, GlobalControl.Instance.GetLocalizationContent(key));
            // NoErrors is checked first, because the failed lookup below logs an error on purpose.
            game.NoErrors();
            // A missing key logs an error naming the row key and then throws
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => GlobalControl.Instance.GetLocalizationContent("missing"));
            Assert.Contains(UnityEngine.Debug.Errors, e => e.Contains("rowPrimaryKey=[missing]"));
        }

        /// <summary>
        /// Four 1080-wide pages give three gaps, so page p sits at p/3. The threshold lies between
        /// the 100 and 400 pixel cases, a -400 drag followed by a 400 drag returns to page 0, and
        /// four -400 drags stop on the last page, 3.
        /// </summary>
        [Theory]
        [InlineData(1, -400)]
        [InlineData(0, -100)]
        [InlineData(0, 400)]
        [InlineData(0, -400, 400)]
        [InlineData(3, -400, -400, -400, -400)]
        public void HelpPagesSnapToTheNextPageAfterAFifthOfAPageDrag(int page, params int[] drags)
        {
            using var game = new Game(start: false);
            var go = new GameObject("Help");
            var content = (RectTransform)go.transform.Find("Viewport/Content");
            content.sizeDelta = new Vector2(3 * 1080, 0);
            // Each Find creates a missing page, giving four pages under Content.
            for (int i = 0; i < 4; i++) content.Find("page" + i);
            var help = go.AddComponent<HelpScroll>();
            help.Show();
            foreach (int dx in drags) game.Run($"drag Help 600 900 {600 + dx} 900", "frames 40");
            Assert.Equal(page, help.CurrentPage);
            Assert.Equal(page / 3f, help.horizontalNormalizedPosition, 4);
            game.NoErrors();
        }

        [Fact]
        public void TheLoadingSpinnerTurnsADegreeAFrameUntilHidden()
        {
            using var game = new Game(start: false);
            var img = new GameObject("Loading").transform.Find("img_Loading");
            img.parent.gameObject.AddComponent<LoadingItem>();
            // After Show and nine frames the image reads -10 degrees. After Hide, five more frames
            // leave it at -10, so hiding stops the turning.
            game.Run("call Loading ShowLoading", "frames 9");
            Assert.Equal(-10f, img.localEulerAngles.z, 3);
            game.Run("call Loading HideLoading", "frames 5");
            Assert.False(img.parent.gameObject.activeSelf);
            Assert.False(img.gameObject.activeSelf);
            Assert.Equal(-10f, img.localEulerAngles.z, 3);
            game.NoErrors();
        }

        [Fact]
        public void RecyclingResetsATileAndThePiecesOfAPuzzleCard()
        {
            using var game = new Game();
            var tile = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture").transform;
            var card = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Puzzle").transform;
            foreach (var t in new[] { tile, card.Find("mask/piece2") })
            {
                t.Find("node_lock").gameObject.SetActive(true);
                t.Find("node_completed").gameObject.SetActive(true);
                t.Find("node_loading").gameObject.SetActive(false);
                t.Find("mask/rawImg_lineDraft").GetComponent<RawImage>().texture = new Texture2D(2, 2);
            }
            card.Find("mask/rawImg_completionDiagram").gameObject.SetActive(true);
            int clicks = 0;
            tile.GetComponent<Button>().onClick.AddListener(() => clicks++);
            // ItemRecycling, sent by message, turns the lock and completed marks off, turns
            // loading on, clears the draft and removes the click listeners. On a puzzle card it
            // also resets each piece and hides the completion picture.
            tile.SendMessage("ItemRecycling");
            card.SendMessage("ItemRecycling");
            foreach (var t in new[] { tile, card.Find("mask/piece2") })
            {
                Assert.False(t.Find("node_lock").gameObject.activeSelf);
                Assert.False(t.Find("node_completed").gameObject.activeSelf);
                Assert.True(t.Find("node_loading").gameObject.activeSelf);
                Assert.Null(t.Find("mask/rawImg_lineDraft").GetComponent<RawImage>().texture);
            }
            Assert.False(card.Find("mask/rawImg_completionDiagram").gameObject.activeSelf);
            Assert.True(card.Find("mask/node_loading").gameObject.activeSelf);
            tile.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(0, clicks);
            game.NoErrors();
        }
    }
}
