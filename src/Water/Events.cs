/*
 * Holds a static registry of seasonal events keyed by id. Init builds the list, lets each item set
 * up its remote variables and indexes it in the dictionary. It must run before any lookup and only
 * once, since a repeated id makes Dictionary.Add throw. Every lookup tolerates an unknown id:
 * progress reads 0, completion checks return false, and GetEvent falls back to the first list
 * entry.
 */
using System.Collections.Generic;
using Five;
using UnityEngine;

namespace Water
{
    public static class Events
    {
        private static Dictionary<string, EventItem> eventsDict = new Dictionary<string, EventItem>();
        private static List<EventItem> allEvents;
        
        public static void Init()
        {
            allEvents = new List<EventItem>();
            
            // This entry must stay at index 0. GetEvent returns allEvents[0] for unknown ids, so
            // reads and writes for missing events land on this entry.
            allEvents.Add(new EventItem(){ id="dummy_event" });
            allEvents.Add(new EventItem()
            {
                id = "winter2018",
                remoteVarsCollection = "winter",
                targetValue = 10f,
            });
            allEvents.Add(new EventItem()
            {
                id = "valentine2019",
                remoteVarsCollection = "valentine",
                targetValue = 14f,
                startTimestamp = 0,
                finishTimestamp = 1551312000,
            });
            
            PutArrayToDictionary(allEvents, eventsDict);
        }

        static void PutArrayToDictionary<T>(List<T> ts, Dictionary<string, T> dict)
            where T: EventItem
        {
            for (int i = 0; i < ts.Count; i++)
            {
                ts[i].SetupRemoteVars();
                dict.Add(ts[i].id, ts[i]);
            }
        }

        public static string EventKey(string id)
        {
            // Example: "valentine2019" becomes "event_valentine2019".
            return "event_" + id;
        }
        
        
        public static float IncrementProgress(string id, string variableName, float progress, bool isMainProgress)
        {
            EventItem e;
            if(eventsDict.TryGetValue(id, out e))
            {
                // Returns whatever the event reports after adding the progress; an unknown id
                // changes nothing and returns 0.
                return e.IncrementProgress(variableName, progress, isMainProgress);
            }
            return 0;
        }

        public static float GetProgress(string id, string variableName)
        {
            EventItem e;
            if (eventsDict.TryGetValue(id, out e))
            {
                return e.GetProgress(variableName);
            }
            return 0;
        }
        
        public static void CompleteEvent(string id)
        {
            EventItem e;
            if (eventsDict.TryGetValue(id, out e))
            {
                e.Complete();
            }
        }

        public static bool IsCompleted(string id)
        {
            EventItem e;
            return eventsDict.TryGetValue(id, out e) && e.IsCompleted();
        }

        public static EventItem GetEvent(string id)
        {
            EventItem e;
            if (eventsDict.TryGetValue(id, out e))
            {
                return e;
            }

            return allEvents[0];
        }
    }
}
