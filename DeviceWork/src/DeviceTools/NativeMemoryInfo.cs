/*
 * Reports on memory held by the native OSAL layer. An instance is a snapshot of size, free and
 * allocated bytes taken at construction. Static members dump the allocated blocks as hex and text
 * and can track allocations. The static constructor calls DeviceInitializer.Load, so the native
 * assembly is registered before OSAL.Instance is used. StartSpy attaches a MemorySpy to the OSAL
 * allocation events; PrintSpyDump requires it; StopSpy detaches it; ReinitializeMemory resets
 * native memory and the spy's counts together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceTools
{
    using nDeviceCPPExtract;

    public sealed class NativeMemoryInfo
    {
        /// <summary>
        /// Values are fixed at construction and do not follow later allocations. Allocated is
        /// derived from the other two values, for example Size 1000 with Free 300 gives 700.
        /// </summary>
        public NativeMemoryInfo()
        {
            OSAL.MemoryStateInfo mi = OSAL.Instance.MemoryState;
            Allocated = mi.Size - mi.Free;
            Description = mi.Description;
            TotalSize = mi.Size;
            Free = mi.Free;
        }
        static NativeMemoryInfo()
        {
            DeviceInitializer.Load();
        }
        /// <summary>
        /// The single spy shared by all static members; it is null while tracking is off.
        /// </summary>
        static MemorySpy memSpy;

        /// <summary>
        /// A second call keeps the running spy and its counts.
        /// </summary>
        public static void StartSpy()
        {
            if (memSpy == null)
                memSpy = new MemorySpy();
        }

        public static void StopSpy()
        {
            if (memSpy == null)
                return;

            memSpy.Dispose();
            memSpy = null;
        }

        /// <summary>
        /// Throws if StartSpy has not been called. Each output line gives a still-allocated block
        /// id with the allocation counter values at its first and latest allocation.
        /// </summary>
        public static string PrintSpyDump()
        {
            if (memSpy == null)
                throw new InvalidOperationException("MemorySpy is not initialized");

            StringBuilder sb = new StringBuilder();
            // Indexes hands out a copy of the keys taken under the lock, so allocations made during
            // this loop leave the enumeration intact.
            foreach (int index in memSpy.Indexes)
            {
                MemorySpy.Block b = memSpy[index];
                // Freed ids stay in the map with Disposed set until Clear, so they are skipped
                // here.
                if (b.Disposed)
                    continue;
                sb.AppendFormat("Block {0}: fa_time {1}, la_time {2}{3}", index, b.FirstAccessIndex, b.LastAccessIndex, Environment.NewLine);
            }
            return sb.ToString();
        }
        /// <summary>
        /// The spy is cleared together with the memory, so counters restart at 1 and ids from
        /// before the reset no longer show.
        /// </summary>
        public static void ReinitializeMemory(bool randomize)
        {
            OSAL.Instance.ReinitializeMemory(randomize);
            if (memSpy != null)
                memSpy.Clear();
        }


        /// <summary>
        /// For each block it writes a header with the index, the byte length and the address in
        /// hex, then the dump. The final line is the byte sum, so blocks of 16 and 4 bytes end with
        /// "Total: 20".
        /// </summary>
        public static string PrintAllocatedDump()
        {
            int len = 0;
            var blocks = OSAL.Instance.MemoryDump;
            StringBuilder res = new StringBuilder();

            for (int i = 0; i < blocks.Length; i++)
            {
                res.AppendFormat("Block {0}: size {1}, address {2:X}\r\n", i, blocks[i].Data.Length, blocks[i].Address);
                res.Append(ByteArrayToDump(blocks[i].Data));
                res.Append(Environment.NewLine);
                len += blocks[i].Data.Length;
            }
            res.AppendFormat("Total: {0}{1}", len, Environment.NewLine);
            return res.ToString();
        }

        /// <summary>
        /// Each line holds up to lineSize hex pairs, then the same bytes as text. The line count is
        /// rounded up, so 20 bytes at 16 per line give 2 lines, the second with 4 bytes. An empty
        /// array returns an empty string.
        /// </summary>
        public static string ByteArrayToDump(byte[] data, int lineSize = 16)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (lineSize <= 0)
                throw new ArgumentOutOfRangeException("lineSize");

            Encoding cp1251 = Encoding.GetEncoding(1251);

            StringBuilder sb = new StringBuilder();
            int lines = data.Length / lineSize;
            if (data.Length % lineSize > 0)
                lines++;
            for (int line = 0; line < lines; line++)
            {
                int c = line * lineSize;
                int maxC = c + lineSize;
                int dataMax = Math.Min(data.Length, maxC);
                for (int k = c; k < dataMax; k++)
                {
                    // "{0:X}" gives one digit below 16, so the padding turns "A " into "0A " and
                    // keeps every cell 3 characters wide.
                    string hex = string.Format("{0:X} ", data[k]);
                    while(hex.Length < 3)
                        hex = "0" + hex;
                    sb.Append(hex);
                }
                // maxC - data.Length is positive only on a short last line. In the 20-byte example
                // that line gets 12 blank cells, so its text column lines up with the lines above.
                for (int k = 0; k < maxC - data.Length; k++)
                    sb.Append("   ");

                for (int k = c; k < dataMax; k++)
                {
                    // Only 33 to 126 are shown as characters, decoded one byte at a time with code
                    // page 1251. Space and all other bytes print as dots.
                    if(data[k] >= 33 && data[k] <= 126)
                        sb.Append(cp1251.GetString(data, k, 1));
                    else
                        sb.Append(".");
                }
                // No line break is added after the last line.
                if(dataMax != data.Length)
                    sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }

        public string Description { get; private set; }
        public ulong TotalSize { get; private set; }
        public ulong Allocated { get; private set; }
        public ulong Free { get; private set; }

        /// <summary>
        /// Keyed by native block id. AllocationCounter counts allocation events since creation or
        /// Clear. Trace: allocating id 5 gives it first=1 and last=1; allocating id 7 counts 2;
        /// freeing 5 marks it disposed; allocating 5 again gives first=1, last=3 and live.
        /// </summary>
        private sealed class MemorySpy : IDisposable
        {
            public sealed class Block : IDisposable
            {

                public readonly int FirstAccessIndex;

                public int LastAccessIndex { get; private set; }

                public bool Disposed { get; private set; }

                public Block(int accessIndex)
                {
                    FirstAccessIndex = accessIndex;
                    LastAccessIndex = accessIndex;
                }

                /// <summary>
                /// Also revives a disposed block when its id is allocated again.
                /// </summary>
                public void Use(int accessIndex)
                {
                    LastAccessIndex = accessIndex;
                    Disposed = false;
                }

                public void Dispose()
                {
                    Disposed = true;
                }
            }

            private readonly Dictionary<int, Block> blocks;
            private bool initialized;

            public MemorySpy()
            {
                var osal = OSAL.Instance;
                osal.AllocMemoryEvent += RegisterBlock;
                osal.FreeMemoryEvent += UnregisterBlock;

                blocks = new Dictionary<int, Block>();
                initialized = true;
            }

            public int AllocationCounter { get; private set; }

            public IEnumerable<int> Indexes
            {
                get
                {
                    lock (this)
                    {
                        return blocks.Keys.ToArray();
                    }
                }
            }

            /// <summary>
            /// Returns null for an id that is not in the map.
            /// </summary>
            public Block this[int index]
            {
                get
                {
                    lock (this)
                    {
                        Block b;
                        if (blocks.TryGetValue(index, out b))
                            return b;
                    }

                    return null;
                }
            }

            public void Clear()
            {
                lock (this)
                {
                    AllocationCounter = 0;
                    blocks.Clear();
                }
            }

            /// <summary>
            /// The counter advances on every allocation event, so a block's indexes show its order
            /// among all allocations.
            /// </summary>
            private void RegisterBlock(int id)
            {
                lock (this)
                {
                    AllocationCounter++;
                    Block b;
                    if (!blocks.TryGetValue(id, out b))
                    {
                        b = new Block(AllocationCounter);
                        blocks.Add(id, b);
                    }
                    b.Use(AllocationCounter);
                }
            }

            /// <summary>
            /// A free for an unknown id is ignored. A known block is kept and only marked, so its
            /// history stays.
            /// </summary>
            private void UnregisterBlock(int id)
            {
                lock (this)
                {
                    if (blocks.ContainsKey(id))
                        blocks[id].Dispose();
                }
            }

            /// <summary>
            /// A second call returns early. Unsubscribing from both events stops further counting.
            /// </summary>
            public void Dispose()
            {
                if (!initialized)
                    return;
                initialized = false;

                var osal = OSAL.Instance;
                osal.AllocMemoryEvent -= RegisterBlock;
                osal.FreeMemoryEvent -= UnregisterBlock;

                blocks.Clear();
            }
        }
    }
}
