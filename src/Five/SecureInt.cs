/*
 * An int that is never stored as itself: it keeps the value XOR-ed with a per-instance mask, so a
 * memory scan does not find it. The default (mask 0, stored 0) is 0.
 */
using System;
using UnityEngine;

namespace Five
{
    [Serializable]
    public struct SecureInt
    {
        private static uint seed = 0x9E3779B9u;

        [SerializeField]
        private int mask;

        [SerializeField]
        private int stored;

        public SecureInt(int value)
        {
            mask = NextMask();
            stored = value ^ mask;
        }

        public int Value
        {
            get { return stored ^ mask; }
        }

        public static SecureInt operator +(SecureInt a, int b)
        {
            return new SecureInt(a.Value + b);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        // xorshift32: deterministic, and it leaves UnityEngine.Random's sequence alone.
        private static int NextMask()
        {
            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            return (int)(seed | 1u);
        }
    }
}
