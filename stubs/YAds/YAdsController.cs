// Stands in for the Android ad bridge YAdsController: full-screen and insert ads are only logged; a video rewards through GiftAction two frames later.
using System;
using System.Collections.Generic;
using UnityEngine;

public class YAdsController : MonoBehaviour
{
    public static Action GiftAction;

    internal static List<string> shown = new List<string>();

    public static void ShowFullVideo(int id, string desc)
    {
        shown.Add("FullVideo " + id);
        Debug.Log("[YAds] ShowFullVideo " + id + " " + desc);
    }

    public static void ShowInsert(int id, string desc)
    {
        shown.Add("Insert " + id);
        Debug.Log("[YAds] ShowInsert " + id + " " + desc);
    }

    public static void ShowVideo(int id, string desc)
    {
        shown.Add("Video " + id);
        Debug.Log("[YAds] ShowVideo " + id + " " + desc);
        Engine.Schedule(2, () =>
        {
            Action gift = GiftAction;
            GiftAction = null;
            if (gift != null)
            {
                gift();
            }
        });
    }

    public static void ShowToast(string msg)
    {
        Debug.Log("[Toast] " + msg);
    }
}
