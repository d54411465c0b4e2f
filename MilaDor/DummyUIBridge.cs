/*
 * Implements the UI bridge by printing one console line for blocking and one for unblocking; the
 * methods are explicit, so callers need an IUIBridge reference to call them.
 */
using System;

namespace MilaDor
{
    public class DummyUIBridge : IUIBridge
    {
        void IUIBridge.BlockContent()
        {
            Console.WriteLine("Block content");
        }

        void IUIBridge.UnblockContent()
        {
            Console.WriteLine("Unblock content");
        }

        public static DummyUIBridge Instance { get; } = new DummyUIBridge();

        public DummyUIBridge() { }
    }
}
