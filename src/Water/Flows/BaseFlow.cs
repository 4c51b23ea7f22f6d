/*
 * Base for game-mode flows. Every hook is a no-op, OnUpdate keeps the level in Progress, no stars
 * are awarded and the thumbnail prefix is empty, so subclasses override only what their mode
 * needs.
 */
using Five;
using UnityEngine;
using Water.Items;

namespace Water.Flows
{
    public class BaseFlow
    {
        public enum State
        {
            Progress,
            Completed,
            Failed
        }

        public virtual void OnInitialized() {}
        public virtual void OnReady() {}
        public virtual void OnDestroyed() {}
        public virtual void OnDeserialized() {}
        public virtual void OnItemSpawned(Item item) {}
        public virtual void OnSimulationStarted() {}

        public virtual int GetStarReceived()
        {
            return 0;
        }

        public virtual State OnUpdate()
        {
            return State.Progress;
        }
        
        public virtual string GetThumbnailPrefix()
        {
            return string.Empty;
        }
     
    }
}
