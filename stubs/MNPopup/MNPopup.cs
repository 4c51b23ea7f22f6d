// Stands in for the native dialog plug-in (MNPopup, MNRateUsPopup): a shown dialog waits until the user or a test picks an action with MNPopup.Choose.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MNPopup
{
    public delegate void MNPopupAction();

    public string title;
    public string message;

    private readonly List<string> actions = new List<string>();
    private readonly List<MNPopupAction> callbacks = new List<MNPopupAction>();

    public MNPopup(string title, string message)
    {
        this.title = title;
        this.message = message;
    }

    public static MNPopup Current { get; private set; }

    public IReadOnlyList<string> Actions
    {
        get
        {
            return actions;
        }
    }

    public MNPopup AddAction(string title, MNPopupAction callback)
    {
        actions.Add(title);
        callbacks.Add(callback);
        return this;
    }

    public void Show()
    {
        Current = this;
        Debug.Log("[Popup] " + title + " | " + message + " | " + string.Join(" ", actions.Select((a, i) => (i + 1) + ") " + a)));
    }

    public static bool Choose(int index)
    {
        MNPopup popup = Current;
        if (popup == null || index < 0 || index >= popup.callbacks.Count)
        {
            return false;
        }
        Current = null;
        Debug.Log("[Popup] chose " + (index + 1) + ") " + popup.actions[index]);
        if (popup.callbacks[index] != null)
        {
            popup.callbacks[index]();
        }
        return true;
    }
}

public class MNRateUsPopup
{
    private readonly string title;
    private readonly string message;
    private readonly string rateUs;
    private readonly string decline;
    private readonly string remind;
    private string url;
    private MNPopup.MNPopupAction onRateUs;
    private MNPopup.MNPopupAction onDecline;
    private MNPopup.MNPopupAction onRemind;
    private MNPopup.MNPopupAction onDismiss;

    public MNRateUsPopup(string title, string message, string rateUs, string decline, string remind)
    {
        this.title = title;
        this.message = message;
        this.rateUs = rateUs;
        this.decline = decline;
        this.remind = remind;
    }

    public void SetAndroidAppUrl(string url)
    {
        this.url = url;
    }

    public void AddRateUsListener(MNPopup.MNPopupAction callback)
    {
        onRateUs += callback;
    }

    public void AddDeclineListener(MNPopup.MNPopupAction callback)
    {
        onDecline += callback;
    }

    public void AddRemindListener(MNPopup.MNPopupAction callback)
    {
        onRemind += callback;
    }

    public void AddDismissListener(MNPopup.MNPopupAction callback)
    {
        onDismiss += callback;
    }

    public void Show()
    {
        new MNPopup(title, message)
            .AddAction(rateUs, () =>
            {
                if (url != null)
                {
                    Application.OpenURL(url);
                }
                if (onRateUs != null)
                {
                    onRateUs();
                }
            })
            .AddAction(decline, () =>
            {
                if (onDecline != null)
                {
                    onDecline();
                }
            })
            .AddAction(remind, () =>
            {
                if (onRemind != null)
                {
                    onRemind();
                }
            })
            .Show();
    }
}
