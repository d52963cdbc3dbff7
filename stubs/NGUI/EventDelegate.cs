// Replacement for NGUI's EventDelegate (small working version for the console host).
using System.Collections.Generic;

/// <summary>A parameterless callback kept in lists such as UIProgressBar.onChange or UITweener.onFinished.</summary>
public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback m_Callback;

    public EventDelegate(Callback call) { m_Callback = call; }

    public bool Execute()
    {
        if (m_Callback == null) return false;
        m_Callback();
        return true;
    }

    /// <summary>Adds the callback unless the same one is already in the list; returns its EventDelegate.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null || callback == null) return null;
        foreach (EventDelegate del in list)
            if (del != null && del.m_Callback == callback) return del;
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    /// <summary>Runs every delegate of the list (a copy, so callbacks may change the list).</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
            if (del != null) del.Execute();
    }
}
