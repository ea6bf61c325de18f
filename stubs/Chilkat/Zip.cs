// Stand-in for the Chilkat zip component, with the members ZipWrapper calls. Its licence stays in
// force: UnlockComponent refuses every unlock code, and a locked component does no work, so every
// other member throws. OutputFilter then sends the message uncompressed by its own fallback.
using System;

namespace Chilkat
{
    public class Zip
    {
        /// <summary>No unlock code is accepted here.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            return false;
        }

        public ZipEntry AppendNew(string fileName) => throw Locked();

        public byte[] WriteToMemory() => throw Locked();

        public bool OpenFromMemory(byte[] data) => throw Locked();

        public ZipEntry GetEntryByName(string name) => throw Locked();

        internal static Exception Locked() => new InvalidOperationException("The zip component is not unlocked.");
    }

    public class ZipEntry
    {
        public void AppendData(byte[] data) => throw Zip.Locked();

        public byte[] Inflate() => throw Zip.Locked();
    }
}
