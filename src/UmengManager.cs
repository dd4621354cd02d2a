/*
 * Keeps one analytics object alive across scene loads and forwards the app's pause, resume and
 * quit events to the Umeng Analytics calls.
 */
using Umeng;
using UnityEngine;
using DigitalColoring;

public class UmengManager : MonoBehaviour
{
    private void Awake()
    {
        // Without this, loading a scene would destroy the object, and later pause and quit events
        // would go unreported.
        DontDestroyOnLoad(transform.gameObject);
    }

    void OnApplicationPause(bool isPause)
    {
        //从前台转入后台被调用
        if (isPause)
        {
            Analytics.onPause();
        }
        else
        {
            //从后台再转回程序 被调用
            Analytics.onResume();
        }
    }

    void OnApplicationQuit()
    {
        Analytics.onKillProcess();
    }
}
