/*
 * Rewarded-video prompt. Awake registers it with GlobalControl, WatchVideo asks for the
 * unlock-texture ad, and CloseButtonClick plays the hide animation.
 */
using DigitalColoring;
using UnityEngine;
using UnityEngine.UI;
using static DigitalColoring.GameDefine;

public class WatchVideoPopup : MonoBehaviour
{
    public RawImage image;
    public Animator animator;

    public bool isShowing = false;

    private void Awake()
    {
        GlobalControl.Instance.SetWatchVideoPopup(this);

        animator.transform.GetComponent<Animator>();

    }

    public void WatchVideo()
    {
        // The enum value names the reward the ad grants.
        GlobalControl.Instance.ShowRewardVideo(ShowRewardVideoEventsName.UnLockTextureItem); // “观看视频”调用“播放激励广告视频”
    }

    public void CloseButtonClick()
    {
        animator.Play("WatchVedioPopup_hide"); // 弹窗消失
        // Cleared when the hide animation starts, not when it ends.
        isShowing = false;
    }
}
