using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named notifications between components. PostNotification sends the name as a message to the
/// objects of every observer registered for it (the sender's included; objects without such a
/// method ignore it). Destroyed observers are dropped.
/// </summary>
public class NotificationCenter
{
    static NotificationCenter defaultCenter;
    Dictionary<string, List<Component>> observers = new Dictionary<string, List<Component>>();

    public static NotificationCenter DefaultCenter
    {
        get
        {
            if (defaultCenter == null)
            {
                defaultCenter = new NotificationCenter();
            }
            return defaultCenter;
        }
    }

    public void AddObserver(Component observer, string name)
    {
        List<Component> list;
        if (!observers.TryGetValue(name, out list))
        {
            list = new List<Component>();
            observers[name] = list;
        }
        if (!list.Contains(observer))
        {
            list.Add(observer);
        }
    }

    public void PostNotification(Component sender, string name)
    {
        List<Component> list;
        if (!observers.TryGetValue(name, out list))
        {
            return;
        }
        list.RemoveAll(observer => observer == null);
        foreach (Component observer in list.ToArray())
        {
            observer.SendMessage(name, SendMessageOptions.DontRequireReceiver);
        }
    }
}
