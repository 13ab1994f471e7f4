/*
 * Message centre keyed by id: handlers subscribe to an id and Broadcast calls each of them with
 * one argument.
 */
using System;
using System.Collections.Generic;

public class MsgCenterT<T>
{
    private static readonly MsgCenterT<T> _instance = new MsgCenterT<T>();

    public static MsgCenterT<T> instance
    {
        get { return _instance; }
    }

    private Dictionary<T, List<Action<object>>> handlers = new Dictionary<T, List<Action<object>>>();

    public void Subscribe(T id, Action<object> handler)
    {
        List<Action<object>> list;
        if (!handlers.TryGetValue(id, out list))
        {
            list = new List<Action<object>>();
            handlers[id] = list;
        }
        list.Add(handler);
    }

    public void Unsubscribe(T id, Action<object> handler)
    {
        List<Action<object>> list;
        if (handlers.TryGetValue(id, out list))
        {
            list.Remove(handler);
        }
    }

    public void Broadcast(T id, object arg)
    {
        List<Action<object>> list;
        if (handlers.TryGetValue(id, out list))
        {
            // A copy, so handlers may subscribe or unsubscribe while being called.
            var copy = list.ToArray();
            for (int i = 0; i < copy.Length; ++i)
            {
                copy[i](arg);
            }
        }
    }
}
