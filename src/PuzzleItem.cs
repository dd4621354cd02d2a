/*
 * Manages one puzzle card made of several texture pieces, showing it in four ways: as a pooled
 * list item, on its own panel, as an event (activity) puzzle and on the completed panel. Each show
 * method binds the pieces, in List_PuzzleTextureInfoName order, to the children of the card's
 * "mask" node, then restarts one coroutine. That coroutine waits for every piece's HistoricalObj,
 * may load the completion image and finally hides the loading node. The matching hide method
 * releases the pieces, stops the coroutine and clears the shared isPuzzleItemShow flag and game
 * object so that a show can run again. Completion and the next piece to play are worked out from
 * each piece's history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class PuzzleItem : BaseItem
    {
        /// <summary>
        /// Set from outside; every show method except AlonePanelToShow returns early until it is
        /// true.
        /// </summary>
        public bool isImagesJsonLoaded;
        public readonly string albumName;
        public readonly string albumFolderName;
        public readonly string puzzleName;
        public readonly string puzzleFolderName;
        public readonly string completionDiagramName;
        public readonly Transform puzzleParent;

        public const int puzzleSize = 925;
        public const int puzzleSpacing = 20;
        public const int puzzlePadding = 30;
        /// <summary>
        /// Anchors the card at the left edge, vertically centred, in the list view.
        /// </summary>
        public static readonly Vector2 puzzleAnchors = new Vector2(0, 0.5f);
        public readonly float puzzleRectXMin;
        public readonly float puzzleRectXMax;
        public readonly float puzzleRectYMin;
        public readonly float puzzleRectYMax;
        /// <summary>
        /// Guard shared by all show/hide pairs: a show returns if it is already set, and a hide
        /// returns if it is clear, so two shows in a row never bind the pieces twice.
        /// </summary>
        private bool isPuzzleItemShow;
        /// <summary>
        /// Either spawned from the pool here (PuzzleItemShow, AlonePanelToShow) or borrowed from
        /// the caller (the activity and completed-panel shows); the matching hide clears it.
        /// </summary>
        private GameObject puzzleItemGameObject;
        public readonly DateTime eventStartDate;
        public readonly DateTime eventEndDate;

        // 活动拼图的界面节点
        private Transform activityPuzzleNode;

        /// <summary>
        /// Handle of the running PuzzleItemShowIEnumerator, kept so each show can stop the previous
        /// run and each hide can stop the current one.
        /// </summary>
        private Coroutine puzzleItemShowCoroutine;

        public PuzzleItem(string albumName, string albumFolderName, string puzzleName,
            string puzzleFolderName, string completionDiagramName, string eventDate, Transform puzzleParent)
        {
            this.albumName = albumName;
            this.albumFolderName = albumFolderName;
            this.puzzleName = puzzleName;
            this.puzzleFolderName = puzzleFolderName;
            this.completionDiagramName = completionDiagramName;
            this.puzzleParent = puzzleParent;

            // The card is square and centred on its pivot: with puzzleSize 925 the rect spans
            // -462.5 to 462.5 on both axes.
            puzzleRectXMin = puzzleRectYMin = -puzzleSize / 2f;
            puzzleRectXMax = puzzleRectYMax = puzzleSize / 2f;

            // eventDate is expected as "start,end". A string with too few parts or an unparseable
            // date throws inside the try and is caught, so the puzzle counts as a normal one.
            if (!string.IsNullOrEmpty(eventDate))
            {
                try
                {
                    string[] eventDateArray = eventDate.Split(',');

                    eventStartDate = DateTime.Parse(eventDateArray[0]);
                    eventEndDate = DateTime.Parse(eventDateArray[1]);

                    DateTime currentDate = DateTime.Now;

                    // Decided once, against the local clock at construction; the flag does not
                    // change if the event window opens or closes later.
                    IsActivityPuzzle = currentDate >= eventStartDate && currentDate <= eventEndDate;
                }
                catch (Exception)
                {
                    IsActivityPuzzle = false;
                }
            }

            // Both start empty and are filled from outside. The list fixes piece order, and each
            // of its names must be a key in the dictionary, or the lookups in the show methods and
            // GetNext throw.
            List_PuzzleTextureInfoName = new List<string>();
            Dict_PuzzleTextureItem = new Dictionary<string, TextureItem>();
        }

        public List<string> List_PuzzleTextureInfoName { get; private set; }
        public Dictionary<string, TextureItem> Dict_PuzzleTextureItem { get; private set; }
        public Vector2 PuzzleAnchoredPosition { get; set; }
        public Vector3 PuzzleLocalPosition { get; set; }
        public Vector2 AnchoredPosition_ShowAlone { get; set; }
        public Vector2 LocalPosition_ShowAlone { get; set; }
        /// <summary>
        /// 是否为活动拼图
        /// </summary>
        public bool IsActivityPuzzle { get; private set; }

        /// <summary>
        /// 拼图展示
        /// </summary>
        public void PuzzleItemShow()
        {
            // Needs the piece data loaded, and nothing shown yet.
            if (!this.isImagesJsonLoaded || this.isPuzzleItemShow || this.puzzleItemGameObject != null)
            {
                return;
            }

            this.isPuzzleItemShow = true;

            // Taken from the pool under the given parent; PuzzleItemHide returns it with UnSpawn.
            this.puzzleItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Puzzle", this.puzzleParent);

            (this.puzzleItemGameObject.transform as RectTransform).sizeDelta = new Vector2(puzzleSize, puzzleSize);
            (this.puzzleItemGameObject.transform as RectTransform).anchorMin = puzzleAnchors;
            (this.puzzleItemGameObject.transform as RectTransform).anchorMax = puzzleAnchors;
            (this.puzzleItemGameObject.transform as RectTransform).anchoredPosition = this.PuzzleAnchoredPosition;

            for (int i = 0; i < this.List_PuzzleTextureInfoName.Count; i++)
            {
                TextureItem textureItem = this.Dict_PuzzleTextureItem[this.List_PuzzleTextureInfoName[i]];

                // Piece i goes to the i-th child of "mask", so the prefab needs at least as many
                // children as there are piece names.
                textureItem.PuzzleTextureItemShow(this.puzzleItemGameObject.transform.Find("mask").GetChild(i).gameObject);
            }

            // Stopped before restarting so that only one wait/finish coroutine ever drives this
            // card.
            if (this.puzzleItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(this.puzzleItemShowCoroutine);
                this.puzzleItemShowCoroutine = null;
            }
            this.puzzleItemShowCoroutine = GlobalControl.Instance.StartCoroutine(PuzzleItemShowIEnumerator());
        }

        /// <summary>
        /// isShowCompletionDiagram lets the activity and completed-panel views skip the completion
        /// image and the click handler.
        /// </summary>
        private IEnumerator PuzzleItemShowIEnumerator(bool isShowCompletionDiagram = true)
        {
            foreach (var textureItem in this.Dict_PuzzleTextureItem.Values)
            {
                // Yields frame by frame until every piece has a history object, so IsCompleted
                // below sees every piece's real state.
                while (textureItem.HistoricalObj == null)
                {
                    yield return null;
                }
            }

            if (this.IsCompleted() && isShowCompletionDiagram)
            {
                string path_serverTexture2d = $"https://cdn.coloring.example/V2/TextureInfoFolder_v4/{this.albumFolderName}/{this.puzzleFolderName}/{this.completionDiagramName}.png";

                // The callback logs and stops on error, and does nothing if the card has been
                // hidden while the image was loading.
                yield return GlobalControl.Instance.LoadTexture2DIEnumerator(string.Empty, path_serverTexture2d, (string error, Texture2D texture2D) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError(error);
                        return;
                    }

                    if (this.puzzleItemGameObject == null)
                    {
                        return;
                    }

                    var go_rawImg_completionDiagram = this.puzzleItemGameObject.transform.Find("mask/rawImg_completionDiagram").gameObject;

                    go_rawImg_completionDiagram.SetActive(true);
                    go_rawImg_completionDiagram.GetComponent<RawImage>().texture = texture2D;
                });

                // Added once the load returns, whether or not it failed; clicking then sends the
                // card to the completed panel.
                this.puzzleItemGameObject.GetComponent<Button>().onClick.AddListener(() =>
                {
                    GlobalControl.Instance.SendEvent(MethodName.ShowCompletedPanel, this);
                });
            }

            // Runs on every path, so the loading node is hidden once the pieces are ready, even
            // for unfinished puzzles.
            this.puzzleItemGameObject.transform.Find("mask/node_loading").gameObject.SetActive(false);
        }

        /// <summary>
        /// 拼图隐藏
        /// </summary>
        public void PuzzleItemHide()
        {
            // Returns if nothing is shown, so a second hide is harmless.
            if (!this.isPuzzleItemShow || this.puzzleItemGameObject == null)
            {
                return;
            }

            foreach (var textureItem in this.Dict_PuzzleTextureItem.Values)
            {
                textureItem.PuzzleTextureItemHide();
            }

            if (this.puzzleItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(this.puzzleItemShowCoroutine);
                this.puzzleItemShowCoroutine = null;
            }

            // Lets the prefab's own components reset before the object goes back to the pool.
            this.puzzleItemGameObject.SendMessage("ItemRecycling");
            GlobalControl.Instance.UnSpawn(this.puzzleItemGameObject);
            this.puzzleItemGameObject = null;

            this.isPuzzleItemShow = false;
        }

        /// <summary>
        /// Same flow as PuzzleItemShow, but under a given parent at the top-centre anchor and
        /// AnchoredPosition_ShowAlone, and without the isImagesJsonLoaded check.
        /// </summary>
        public void AlonePanelToShow(Transform parent)
        {
            if (this.isPuzzleItemShow || this.puzzleItemGameObject != null)
            {
                return;
            }

            this.isPuzzleItemShow = true;

            this.puzzleItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Puzzle", parent);

            (this.puzzleItemGameObject.transform as RectTransform).sizeDelta = new Vector2(PuzzleItem.puzzleSize, PuzzleItem.puzzleSize);
            (this.puzzleItemGameObject.transform as RectTransform).anchorMin = PuzzleItem.puzzleAnchors_showAlone;
            (this.puzzleItemGameObject.transform as RectTransform).anchorMax = PuzzleItem.puzzleAnchors_showAlone;
            (this.puzzleItemGameObject.transform as RectTransform).anchoredPosition = this.AnchoredPosition_ShowAlone;

            for (int i = 0; i < List_PuzzleTextureInfoName.Count; i++)
            {
                TextureItem textureItem = Dict_PuzzleTextureItem[List_PuzzleTextureInfoName[i]];

                textureItem.PuzzleTextureItemShow(this.puzzleItemGameObject.transform.Find("mask").GetChild(i).gameObject);
            }

            if (this.puzzleItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(this.puzzleItemShowCoroutine);
                this.puzzleItemShowCoroutine = null;
            }
            this.puzzleItemShowCoroutine = GlobalControl.Instance.StartCoroutine(PuzzleItemShowIEnumerator());
        }

        /// <summary>
        /// Top-centre anchor used when the card is shown alone.
        /// </summary>
        public static readonly Vector2 puzzleAnchors_showAlone = new Vector2(0.5f, 1);

        public void ActivityPuzzleItemShow(Transform puzzleItemTransform)
        {
            if (!this.isImagesJsonLoaded || this.isPuzzleItemShow)
            {
                return;
            }

            this.isPuzzleItemShow = true;
            // The card is the caller's own transform, not one spawned from the pool.
            this.puzzleItemGameObject = puzzleItemTransform.gameObject;

            int receivedCount;
            // receivedCount is filled here and used to gate the tiles below and the completion
            // image.
            bool isReceivePuzzle = GlobalControl.Instance.IsReceivePuzzle(this.eventStartDate, this.eventEndDate, out receivedCount);
            if (!isReceivePuzzle)
            {
                // Until the puzzle is received, the receive node is shown and a click claims it,
                // then hides and reshows the card so it is rebuilt with the new count.
                puzzleItemTransform.Find("mask/node_receive").gameObject.SetActive(true);

                puzzleItemTransform.GetComponent<Button>().onClick.AddListener(() =>
                {
                    GlobalControl.Instance.ReceivePuzzle(this.eventStartDate, this.eventEndDate);

                    ActivityPuzzleItemHide();
                    ActivityPuzzleItemShow(puzzleItemTransform);
                });
            }

            for (int i = 0; i < List_PuzzleTextureInfoName.Count; i++)
            {
                TextureItem textureItem = Dict_PuzzleTextureItem[List_PuzzleTextureInfoName[i]];

                var go_tile = puzzleItemTransform.Find("mask").GetChild(i).gameObject;

                // The node_puzzle node is turned on for tiles past receivedCount: with
                // receivedCount 2, tiles 0–2 have it off and tile 3 onward on.
                go_tile.transform.Find("node_puzzle").gameObject.SetActive(i > receivedCount);

                textureItem.ActivityPuzzleItemShow(go_tile);
            }

            if (this.puzzleItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(this.puzzleItemShowCoroutine);
                this.puzzleItemShowCoroutine = null;
            }
            // The completion image and its click handler only come once the puzzle is received and
            // receivedCount is at least 3.
            this.puzzleItemShowCoroutine = GlobalControl.Instance.StartCoroutine(PuzzleItemShowIEnumerator(isReceivePuzzle && receivedCount >= 3));
        }

        /// <summary>
        /// Like PuzzleItemHide, but the object was supplied by the caller, so it is reset with
        /// ItemRecycling and not returned with UnSpawn.
        /// </summary>
        public void ActivityPuzzleItemHide()
        {
            if (!this.isPuzzleItemShow || this.puzzleItemGameObject == null)
            {
                return;
            }

            foreach (var textureItem in this.Dict_PuzzleTextureItem.Values)
            {
                textureItem.PuzzleTextureItemHide();
            }

            if (this.puzzleItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(this.puzzleItemShowCoroutine);
                this.puzzleItemShowCoroutine = null;
            }

            this.puzzleItemGameObject.SendMessage("ItemRecycling");
            this.puzzleItemGameObject = null;

            this.isPuzzleItemShow = false;
        }

        public void PuzzleItemCompletedPanelToShow(Transform puzzleItemTransform)
        {
            if (!this.isImagesJsonLoaded || this.isPuzzleItemShow)
            {
                return;
            }

            this.isPuzzleItemShow = true;
            this.puzzleItemGameObject = puzzleItemTransform.gameObject;

            int receivedCount;

            // Only receivedCount is used here; the returned flag is ignored.
            GlobalControl.Instance.IsReceivePuzzle(this.eventStartDate, this.eventEndDate, out receivedCount);

            for (int i = 0; i < List_PuzzleTextureInfoName.Count; i++)
            {
                TextureItem textureItem = Dict_PuzzleTextureItem[List_PuzzleTextureInfoName[i]];

                var go_tile = puzzleItemTransform.transform.Find("mask").GetChild(i).gameObject;

                // For normal puzzles the tiles' node_puzzle nodes are left as they are.
                if (IsActivityPuzzle)
                {
                    go_tile.transform.Find("node_puzzle").gameObject.SetActive(i > receivedCount);
                }

                textureItem.PuzzleItemCompletedPanelToShow(go_tile);
            }

            if (this.puzzleItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(this.puzzleItemShowCoroutine);
                this.puzzleItemShowCoroutine = null;
            }
            // Passes false: this view only waits for the pieces and hides the loading node.
            this.puzzleItemShowCoroutine = GlobalControl.Instance.StartCoroutine(PuzzleItemShowIEnumerator(false));
        }

        /// <summary>
        /// Mirrors ActivityPuzzleItemHide: the caller's object is reset but not unspawned.
        /// </summary>
        public void PuzzleItemCompletedPanelHide()
        {
            if (!this.isPuzzleItemShow || this.puzzleItemGameObject == null)
            {
                return;
            }

            foreach (var textureItem in this.Dict_PuzzleTextureItem.Values)
            {
                textureItem.PuzzleTextureItemHide();
            }

            if (this.puzzleItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(this.puzzleItemShowCoroutine);
                this.puzzleItemShowCoroutine = null;
            }
            this.puzzleItemGameObject.SendMessage("ItemRecycling");
            this.puzzleItemGameObject = null;

            this.isPuzzleItemShow = false;
        }

        /// <summary>
        /// 完成度为 100% 时 返回true
        /// </summary>
        /// <returns></returns>
        public bool IsCompleted()
        {
            // Counts pieces whose history says they are done, making a history for pieces that
            // have none.
            int completedCount = 0;
            foreach (var textureItem in this.Dict_PuzzleTextureItem.Values)
            {
                if (Historical(textureItem).IsCompleted())
                {
                    completedCount++;
                }
            }

            // The percentage is floored, so only all pieces done gives "100%". With 3 of 4 done:
            // 3/4*100 = 75, "75%", false; with 4 of 4 the result is true.
            string progressText = $"{Mathf.FloorToInt((float)completedCount / this.Dict_PuzzleTextureItem.Count * 100)}%";

            return progressText.Equals("100%") ? true : false;
        }

        /// <summary>
        /// 完成度为 100% 时 返回true
        /// </summary>
        /// <param name="progress"></param>
        /// <returns></returns>
        public bool IsCompleted(out string progress)
        {
            int completedCount = 0;
            foreach (var textureItem in this.Dict_PuzzleTextureItem.Values)
            {
                if (Historical(textureItem).IsCompleted())
                {
                    completedCount++;
                }
            }

            // Same count as IsCompleted(), but the floored text such as "75%" is also handed back
            // for display.
            progress = $"{Mathf.FloorToInt((float)completedCount / this.Dict_PuzzleTextureItem.Count * 100)}%";

            return progress.Equals("100%") ? true : false;
        }

        /// <summary>
        /// The piece's history. A piece with no record that no show has given one gets a fresh
        /// HistoricalObject, as TextureItemShowIEnumerator gives it: not done, and played as new.
        /// </summary>
        private static HistoricalObject Historical(TextureItem textureItem)
        {
            // A piece with stored history but no object yet is returned as null.
            if (textureItem.HistoricalObj == null && !GlobalControl.Instance.IsThereHistory(textureItem.textureInfoName))
                textureItem.HistoricalObj = new HistoricalObject(textureItem.albumName, textureItem.textureInfoName, textureItem.textureInfoFolderName, textureItem.isLock, textureItem.isPureVector, textureItem.isColorful);
            return textureItem.HistoricalObj;
        }

        /// <summary>
        /// Returns the first unfinished piece in list order, or null if there is none.
        /// </summary>
        public TextureItem GetNext()
        {
            int receivedCount;
            // Only the count is used, and only for activity puzzles.
            GlobalControl.Instance.IsReceivePuzzle(this.eventStartDate, this.eventEndDate, out receivedCount);

            for (int i = 0; i < List_PuzzleTextureInfoName.Count; i++)
            {
                TextureItem textureItem = Dict_PuzzleTextureItem[List_PuzzleTextureInfoName[i]];
                if (!Historical(textureItem).IsCompleted())
                {
                    if (IsActivityPuzzle)
                    {
                        // Activity puzzles only offer pieces up to receivedCount. With
                        // receivedCount 1, pieces 0 and 1 done and piece 2 unfinished, piece 2 is
                        // skipped, and the result is null if no eligible piece remains.
                        if (i <= receivedCount)
                        {
                            return textureItem;
                        }
                    }
                    else
                    {
                        return textureItem;
                    }
                }
            }

            return null;
        }
    }
}
