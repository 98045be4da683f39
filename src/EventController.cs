/*
 * Declares the event handler signature and the EventData payload, a string-keyed dictionary that
 * holds the event id under a fixed key plus any entries callers add.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventController : MonoBehaviour
{
    public delegate void MethodContainer(EventData ob = null);

    void Awake()
    {
        
    }
}
public class EventData
{
    public Dictionary<string, object> Data;
    string EventIdKey = "EventId";

    public EventData(string eventId)
    {
        Data = new Dictionary<string, object>();
        Data[EventIdKey] = eventId;
    }

    /// <summary>
    /// Builds "Event: id(key:value key:value)" from every entry except the id and writes it to the
    /// Unity console.
    /// </summary>
    public void Log()
    {
        string log = "Event: " + Data[EventIdKey] + "(";
        int index = 0;
        foreach(var data in Data)
        {
            index++;
            if (data.Key != EventIdKey)
            {
                log += data.Key + ":" + data.Value;
                if (index < Data.Count)
                {
                    log += " ";
                }
            }
        }
        log += ")";
        Debug.Log(log);
    }
}
