using System;
using System.Collections.Generic;
using UnityEngine;

namespace Five
{
    public sealed class Blueprint<T>
    {
        public interface IPattern
        {
            int GetSizeX();
            int GetSizeY();
            T GetData(int x, int y);
        }

        public int SizeX
        {
            get
            {
                return sizeX;
            }
        }

        public int SizeY
        {
            get
            {
                return sizeY;
            }
        }

        private Slot[][] slots;
        private int sizeX;
        private int sizeY;

        private List<Slot> availableSlot;
        private List<Slot> usedSlot;
        
        public Blueprint(int sizeX, int sizeY)
        {
            slots = new Slot[sizeY][];

            availableSlot = new List<Slot>(sizeX * sizeY);
            usedSlot = new List<Slot>(sizeX * sizeY);

            for (int y = 0; y < slots.Length; y++)
            {
                slots[y] = new Slot[sizeX];
                for (int x = 0; x < slots[y].Length; x++)
                {
                    var slot = new Slot(x, y, default(T), true);
                    slots[y][x] = slot;
                    availableSlot.Add(slot);
                }
            }

            this.sizeX = sizeX;
            this.sizeY = sizeY;
        }

        public void Clear()
        {
            ReleaseAllSlots();

            for (int y = 0; y < slots.Length; y++)
            {
                for (int x = 0; x < slots[y].Length; x++)
                {
                    slots[y][x].data = default(T);
                    slots[y][x].enabled = true;
                }
            }
        }
        
        public Slot Get(int x, int y)
        {
            return slots[y][x];
        }

        public void Set(int x, int y, T data, bool enabled)
        {
            var slot = Get(x, y);
            slot.data = data;
            slot.enabled = enabled;
        }

        public Slot RetainRandomSlot()
        {
            var i = UnityEngine.Random.Range(0, availableSlot.Count);
            var slot = availableSlot[i];
            availableSlot.RemoveAt(i);
            usedSlot.Add(slot);

            return slot;
        }

        public void ReleaseAllSlots()
        {
            while (usedSlot.Count > 0)
            {
                var slot = usedSlot[0];
                usedSlot.RemoveAt(0);
                availableSlot.Add(slot);
            }
        }

        public void ApplyPattern(IPattern pattern)
        {
            var sizeX = pattern.GetSizeX();
            var sizeY = pattern.GetSizeY();

            for (int y = 0; y < sizeY; y++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    Set(x, y, pattern.GetData(x, y), true);
                }
            }
        }

        public class Slot
        {
            public int x;
            public int y;
            public T data;
            public bool enabled;

            public Slot(int x, int y, T data, bool enabled)
            {
                this.x = x;
                this.y = y;
                this.data = data;
                this.enabled = enabled;
            }
        }
    }
}
