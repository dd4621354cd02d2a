/*
 * Settings screen that toggles vibration and background audio. Vibration is stored in PlayerPrefs
 * "Vibration" as 1 or 0 and mirrored in the static Vibration flag. Audio goes through
 * GlobalControl. Icons are set from Spritelist, where index 1 shows on and index 0 shows off.
 * Start finds GlobalControl by object name, loads the vibration setting, then Initsetting sets
 * both icons.
 */
using System.Collections.Generic;
using UnityEngine;
using DigitalColoring;
using UnityEngine.UI;


public class Setting_panel : MonoBehaviour
{

    public Image[] imagearray;
    //0:振动, 1:背景音乐
    public static bool Vibration = false;

    public List<Sprite> Spritelist=new List<Sprite>();
    public List<GameObject> viewlist = new List<GameObject>();

    GlobalControl globalControl;

    // Start is called before the first frame update
    void Start()
    {
        globalControl = GameObject.Find("GlobalControl").GetComponent<GlobalControl>();
        if (!PlayerPrefs.HasKey("Vibration"))
        {
            // On first run with no saved key, vibration defaults to on.
            PlayerPrefs.SetInt("Vibration", 1);
            Vibration = PlayerPrefs.GetInt("Vibration") == 1 ? true : false;
        }
        else
        {
            Vibration = PlayerPrefs.GetInt("Vibration") == 1 ? true : false;
        }
        Initsetting();

    }


    public void Vibrations()
    {
        bool isVibrationOn = PlayerPrefs.GetInt("Vibration") == 1 ? true : false;
        if (isVibrationOn)
        {
            PlayerPrefs.SetInt("Vibration", 0);
            imagearray[0].sprite = Spritelist[0];
            Debug.Log("关闭振动");
        }
        else
        {
            PlayerPrefs.SetInt("Vibration", 1);
            imagearray[0].sprite = Spritelist[1];
            Debug.Log("开启振动");
        }

        // The static flag follows the new stored value: a stored 1 is rewritten to 0 and Vibration
        // becomes false.
        Vibration = !isVibrationOn;
    }


    public void Audio()
    {
        // The sprite is chosen from the audio state read before SetAudioSwitch runs: with audio
        // on, it shows Spritelist[0], the sprite Initsetting uses for off.
        imagearray[1].sprite = globalControl.GetIsAudioOn() ? Spritelist[0] : Spritelist[1];
        globalControl.SetAudioSwitch();
    }


    private void Initsetting()
    {
        imagearray[0].sprite = Vibration ? Spritelist[1] : Spritelist[0];

        imagearray[1].sprite = globalControl.GetIsAudioOn() ? Spritelist[1] : Spritelist[0];
    }



    public static void VibrationLong()
    {
        using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        using AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

        // Calls a Java method named "Vibration" on the current Android activity; AndroidJavaClass
        // reaches Java only on an Android player.
        jo.Call("Vibration");
    }



}
