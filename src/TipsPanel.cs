/*
 * One modal panel hosts several prompt nodes: buying a theme, earning diamonds or props through
 * reward videos, confirming deletion or replay of a history entry, and reporting video or save
 * results. Each Show method activates the panel and one node, then rewires that node's buttons
 * after RemoveAllListeners, so handlers from an earlier showing do not pile up. Close only
 * deactivates the panel; OnDisable then hides every node, so the next Show starts clean. The
 * unlock-texture prompt is a small state flow: it opens in a loading state,
 * SurveillanceVideoLoading enables watching once a reward video is loaded, and
 * UnlockTextureItemVideoLoadFail switches to a reload option.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace DigitalColoring
{
    public class TipsPanel : MonoBehaviour
    {
        /// <summary>
        /// Plays the unlock-failure animation and is reset to the Normal state once a video loads.
        /// </summary>
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private Transform node_whetherToBuyThemes;

        [SerializeField]
        private Transform node_addDiamonds;

        [SerializeField]
        private Transform node_addProps;

        [SerializeField]
        private Transform node_coloringCompleted;

        [SerializeField]
        private Transform node_deleteSelectedHistorical;

        [SerializeField]
        private Transform node_replaySelectedHistorical;

        [SerializeField]
        private Transform node_rewardVideoFailsToLoad_normal;

        [SerializeField]
        private Transform node_rewardVideoFailsToLoad_unlockTextureItem;

        [SerializeField]
        private Transform node_nextPuzzleOpensTomorrow;

        [SerializeField]
        private Transform node_savePicture;

        void Start()
        {
            // Lets other code close the panel through a GlobalControl event. Because Start runs on
            // first activation, this registration exists only after the panel has been active
            // once.
            GlobalControl.Instance.AddListener(MethodName.TipsPanelClose, Close);
        }

        private void OnEnable()
        {
            // Moving to the last sibling draws the panel above the other UI under the same parent
            // each time it opens.
            transform.SetAsLastSibling();
        }

        void OnDisable()
        {
            // Runs on every Close, hiding all nodes so a later Show displays only the node it
            // turns on.
            node_whetherToBuyThemes.gameObject.SetActive(false);
            node_addDiamonds.gameObject.SetActive(false);
            node_addProps.gameObject.SetActive(false);
            node_coloringCompleted.gameObject.SetActive(false);
            node_deleteSelectedHistorical.gameObject.SetActive(false);
            node_replaySelectedHistorical.gameObject.SetActive(false);
            node_rewardVideoFailsToLoad_normal.gameObject.SetActive(false);
            node_rewardVideoFailsToLoad_unlockTextureItem.gameObject.SetActive(false);
            node_nextPuzzleOpensTomorrow.gameObject.SetActive(false);
            node_savePicture.gameObject.SetActive(false);
        }

        public void ShowWhetherToBuyThemes(ThemeItem themeItem)
        {
            gameObject.SetActive(true);
            node_whetherToBuyThemes.gameObject.SetActive(true);

            node_whetherToBuyThemes.Find("node_price").GetComponentInChildren<Text>().text = themeItem.price.ToString();

            Button btn_buy = node_whetherToBuyThemes.Find("btn_buy").GetComponent<Button>();
            btn_buy.onClick.RemoveAllListeners();
            btn_buy.onClick.AddListener(() =>
            {
                // The balance is read at click time rather than when the prompt opened, so
                // diamonds earned in between count.
                long current_diamond = GlobalControl.Instance.GetNumberOfDiamonds();

                // Example: with 120 diamonds and a price of 100, the theme is bought and 20
                // remain. With 80 diamonds, the add-diamonds prompt opens instead, and the buy
                // node stays active beside it. The purchase is recorded and paid before
                // UpdateAlonePanel is sent, so handlers that read the state see the theme as
                // bought.
                if (current_diamond >= themeItem.price)
                {
                    //1.设置主题购买为true
                    GlobalControl.Instance.SetThemePurchased(themeItem.themeName);
                    //2.减少金币
                    GlobalControl.Instance.UpdateNumberOfDiamonds(-themeItem.price);
                    //3.更新ThemeAlonePanel资源池
                    GlobalControl.Instance.SendEvent(MethodName.UpdateAlonePanel, themeItem);
                    //4.关闭当前窗口
                    Close();
                    //5.向友盟发送事件
                    GlobalControl.Instance.UMEvent("subject", new System.Collections.Generic.Dictionary<string, string>() { { "subject_pay", themeItem.themeName } });
                }
                else
                {
                    ShowAddDiamonds();
                }
            });
        }

        public void ShowAddDiamonds()
        {
            gameObject.SetActive(true);
            node_addDiamonds.gameObject.SetActive(true);

            int addDiamondsCount = GlobalControl.Instance.GetAddDiamondsCount();
            // The number of grants already used is shown against a limit of 5.
            node_addDiamonds.Find("text_description").GetComponent<Text>().text = string.Format("是否观看广告获得钻石\n额外获取<color=#64A8FA>20</color>钻石\n(上限次数 <color=red>{0}/5</color>)", addDiamondsCount);

            Button btn_watch = node_addDiamonds.Find("btn_watch").GetComponent<Button>();
            // The button is usable while fewer than 5 grants have been used. When it is not,
            // listeners are left as they were, but a non-interactable button ignores clicks.
            btn_watch.interactable = addDiamondsCount < 5;
            if (btn_watch.interactable == true)
            {
                btn_watch.onClick.RemoveAllListeners();
                btn_watch.onClick.AddListener(() =>
                {
                    //编辑器中直接给钻石
                    if (Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        // In the Windows editor, diamonds are granted directly; other platforms
                        // request a reward video tagged AddDiamonds instead.
                        GlobalControl.Instance.AddDiamonds();
                    }
                    else
                    {
                        //打开广告
                        GlobalControl.Instance.ShowRewardVideo(ShowRewardVideoEventsName.AddDiamonds);
                    }
                });
            }
        }

        public void ShowAddProps()
        {
            gameObject.SetActive(true);
            node_addProps.gameObject.SetActive(true);

            // Follows the same pattern as ShowAddDiamonds: the count fills the description and
            // gates the button, here while below 1000. A click in the Windows editor adds a prop
            // directly; elsewhere it requests a reward video tagged AddPromptProps.
            int addPromptPropsCount = GlobalControl.Instance.GetAddPropsCount();
            node_addProps.Find("text_description").GetComponent<Text>().text = string.Format("增加1次提示机会\n(上限次数<color=red>{0}/10</color>)", addPromptPropsCount);

            Button btn_watch = node_addProps.Find("btn_watch").GetComponent<Button>();
            btn_watch.interactable = addPromptPropsCount < 1000;
            if (btn_watch.interactable == true)
            {
                btn_watch.onClick.RemoveAllListeners();
                btn_watch.onClick.AddListener(() =>
                {
                    if (Application.platform == RuntimePlatform.WindowsEditor)
                    {
                        GlobalControl.Instance.AddPromptProps();
                    }
                    else
                    {
                        GlobalControl.Instance.ShowRewardVideo(ShowRewardVideoEventsName.AddPromptProps);
                    }
                });
            }
        }

        public void ShowColoringCompleted(ShowRewardVideoEventsName showRewardVideoEventsName)
        {
            Debug.Log("填色完成" + showRewardVideoEventsName);
            // AdsManager.Videoplaque runs for every event name, but only
            // AddDiamondsWithGameCompleted also closes the panel and moves the game panel to the
            // completed view. This method never activates node_coloringCompleted.
            AdsManager.Videoplaque();
            if (showRewardVideoEventsName == ShowRewardVideoEventsName.AddDiamondsWithGameCompleted)
            {
                Close();
                //切换到填色完成界面
                GlobalControl.Instance.SendEvent(MethodName.GamePanelJumpsToCompletedPanel);
            }
        }

        public void ShowDeleteSelectedHistorical()
        {
            gameObject.SetActive(true);
            node_deleteSelectedHistorical.gameObject.SetActive(true);

            // The panel only sends HistoricalObject_Delete and closes; whatever handles that event
            // does the deletion.
            Button btn_delete = node_deleteSelectedHistorical.Find("btn_delete").GetComponent<Button>();
            btn_delete.onClick.RemoveAllListeners();
            btn_delete.onClick.AddListener(() =>
            {
                GlobalControl.Instance.SendEvent(MethodName.HistoricalObject_Delete);
                Close();
            });
        }

        public void ShowReplaySelectedHistorical()
        {
            gameObject.SetActive(true);
            node_replaySelectedHistorical.gameObject.SetActive(true);

            // Same confirm flow as deletion, but sending HistoricalObject_Replay.
            Button btn_replay = node_replaySelectedHistorical.Find("btn_replay").GetComponent<Button>();
            btn_replay.onClick.RemoveAllListeners();
            btn_replay.onClick.AddListener(() =>
            {
                GlobalControl.Instance.SendEvent(MethodName.HistoricalObject_Replay);
                Close();
            });
        }

        public void ShowRewardVideoFailsToLoad_Normal(bool isCloseThisPanel)
        {
            gameObject.SetActive(true);
            node_rewardVideoFailsToLoad_normal.gameObject.SetActive(true);

            Button btn_close = node_rewardVideoFailsToLoad_normal.Find("btn_close").GetComponent<Button>();
            btn_close.onClick.RemoveAllListeners();
            btn_close.onClick.AddListener(() =>
            {
                // false hides only this node and leaves the panel and any other active node open;
                // true closes the whole panel.
                if (isCloseThisPanel == false)
                {
                    node_rewardVideoFailsToLoad_normal.gameObject.SetActive(false);
                }
                else
                {
                    Close();
                }
            });
        }

        public void ShowRewardVideoFailsToLoad_UnlockTextureItem(ShowRewardVideoEventsName showRewardVideoEventsName)
        {
            gameObject.SetActive(true);
            node_rewardVideoFailsToLoad_unlockTextureItem.gameObject.SetActive(true);

            // Every call resets the node to its loading state: countdown shown, failure view
            // hidden, and the watch button visible but disabled until SurveillanceVideoLoading
            // enables it.
            node_rewardVideoFailsToLoad_unlockTextureItem.Find("node_countdown").gameObject.SetActive(true);
            node_rewardVideoFailsToLoad_unlockTextureItem.Find("node_videoloadfail").gameObject.SetActive(false);

            node_rewardVideoFailsToLoad_unlockTextureItem.Find("text_description").GetComponent<Text>().text = "视频正在加载中...";
            Button btn_watch = node_rewardVideoFailsToLoad_unlockTextureItem.Find("btn_watch").GetComponent<Button>();
            btn_watch.gameObject.SetActive(true);
            btn_watch.interactable = false;
            btn_watch.onClick.RemoveAllListeners();
            // Requests the reward video with the same event name the prompt was opened with.
            btn_watch.onClick.AddListener(() =>
            {
                GlobalControl.Instance.ShowRewardVideo(showRewardVideoEventsName);
                Close();
            });

            Button btn_reload = node_rewardVideoFailsToLoad_unlockTextureItem.Find("btn_reload").GetComponent<Button>();
            // Stays hidden until UnlockTextureItemVideoLoadFail reveals it.
            btn_reload.gameObject.SetActive(false);
            btn_reload.onClick.RemoveAllListeners();
            btn_reload.onClick.AddListener(() =>
            {
                // Closing first lets OnDisable hide the nodes. Reopening then rebuilds the loading
                // state and restarts the failure animation.
                Close();
                ShowRewardVideoFailsToLoad_UnlockTextureItem(showRewardVideoEventsName);
            });


            //无缝解锁图片
            Button btn_fakeUnlock = node_rewardVideoFailsToLoad_unlockTextureItem.Find("btn_fakeUnlock").GetComponent<Button>();
            btn_fakeUnlock.onClick.RemoveAllListeners();
            btn_fakeUnlock.onClick.AddListener(() =>
            {

                //插屏广告
                GlobalControl.Instance.ShowInt();
                // Unlocks without a reward video: ShowInt is called first, then FakeUnlock, then
                // the panel closes.
                GlobalControl.Instance.FakeUnlock();
                Close();

                // Only the next-puzzle case needs the extra step; for any other event name the
                // handler ends after closing.
                if (showRewardVideoEventsName == ShowRewardVideoEventsName.CompletedPanelNextPuzzle)
                {
                    //回到CompletedPanel, 因为解锁图片成功后, 会保存改为, 所以调用方法时, 下一张图已经是别的图片的了, 所以, 此时, 需要重新开始玩该图片
                    GlobalControl.Instance.SendEvent(MethodName.CompletedPanelGoBack);
                    GlobalControl.Instance.GetUseUnlockTextureItem().PlayGame();
                }
            });

            //动画:提示 "解锁图片失败" (会与视频播放成功, "是否解锁图片"相排斥)
            animator.Play("tipsPanel_unlockTextureItemFail");
        }


        //监视视频加载, 视频播放成功, 视频播放失败
        public void SurveillanceVideoLoading()
        {
            // Has an effect only when a reward video is loaded. While none is loaded the loading
            // view stays unchanged, so repeated calls are harmless.
            bool isRVLoaded = GlobalControl.Instance.IsRewardVideoLoaded();
            //视频加载成功, 需要修改当前画面
            //1.动画修改为原始状态
            //2.文本修改为"视频加载成功"
            //3.btn_watch变为可点击交互状态
            if (isRVLoaded == true)
            {
                animator.Play("Normal");
                node_rewardVideoFailsToLoad_unlockTextureItem.Find("text_description").GetComponent<Text>().text = "视频加载成功";
                node_rewardVideoFailsToLoad_unlockTextureItem.Find("btn_watch").GetComponent<Button>().interactable = true;
            }
        }

        public void UnlockTextureItemVideoLoadFail()
        {
            // Switches the unlock node to its failure view: the countdown and watch button are
            // hidden, and the reload button, whose handler reopens the prompt, is shown.
            node_rewardVideoFailsToLoad_unlockTextureItem.Find("node_countdown").gameObject.SetActive(false);
            node_rewardVideoFailsToLoad_unlockTextureItem.Find("node_videoloadfail").gameObject.SetActive(true);

            node_rewardVideoFailsToLoad_unlockTextureItem.Find("text_description").GetComponent<Text>().text = "视频加载失败";
            node_rewardVideoFailsToLoad_unlockTextureItem.Find("btn_watch").gameObject.SetActive(false);

            node_rewardVideoFailsToLoad_unlockTextureItem.Find("btn_reload").gameObject.SetActive(true);
        }

        //下一个图片未开启
        public void ShowNextPuzzleOpensTomorrow()
        {
            gameObject.SetActive(true);
            node_nextPuzzleOpensTomorrow.gameObject.SetActive(true);

            Button btn_goBack = node_nextPuzzleOpensTomorrow.Find("btn_goBack").GetComponent<Button>();
            btn_goBack.onClick.RemoveAllListeners();
            btn_goBack.onClick.AddListener(() =>
            {
                //回到CompletedPanel
                GlobalControl.Instance.SendEvent(MethodName.CompletedPanelGoBack);
                Close();
            });
        }

        public void ShowSavePicture(bool isError)
        {
            gameObject.SetActive(true);
            node_savePicture.gameObject.SetActive(true);
            // Exactly one of the two texts is visible. No button is wired here, so the panel stays
            // open until Close runs, directly or through the TipsPanelClose event.
            node_savePicture.Find("text_success").gameObject.SetActive(isError == false);
            node_savePicture.Find("text_fail").gameObject.SetActive(isError);
        }

        public void Close(params object[] objs)
        {
            // The arguments are ignored; deactivating the panel triggers OnDisable, which hides
            // every node.
            gameObject.SetActive(false);
        }
    }
}
