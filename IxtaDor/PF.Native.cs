using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxtaDor
{
    public partial class PF
    {
        /// <summary>
        /// Pins held for the arrays handed out by Ptr, oldest first. GL keeps client-array
        /// pointers (VertexPointer and the like) until the draw, so a pin has to outlive the call;
        /// only the newest PIN_MAX pins are kept, the older ones are released.
        /// </summary>
        const int PIN_MAX = 64;
        static Dictionary<object, GCHandle> sPin = new Dictionary<object, GCHandle>();
        static Queue<object> sPinOrder = new Queue<object>();

        /// <summary>
        /// Address of array[0]; null for a null array.
        /// </summary>
        public static unsafe void* Ptr<T>(T[] array)
        {
            return Ptr(array, 0);
        }

        /// <summary>
        /// Address of array[offset], offset counted in elements. The array stays pinned after the
        /// call.
        /// </summary>
        public static unsafe void* Ptr<T>(T[] array, int offset)
        {
            if (array == null) return null;
            if (!sPin.ContainsKey(array))
            {
                if (sPinOrder.Count >= PIN_MAX)
                {
                    object old = sPinOrder.Dequeue();
                    sPin[old].Free();
                    sPin.Remove(old);
                }
                sPin[array] = GCHandle.Alloc(array, GCHandleType.Pinned);
                sPinOrder.Enqueue(array);
            }
            return (void*)Marshal.UnsafeAddrOfPinnedArrayElement(array, offset);
        }

        const int STD_OUTPUT_HANDLE = -11;
        const uint ENABLE_VIRTUAL_TERMINAL_PROCESSING = 0x0004;

        /// <summary>
        /// Lets the console take ANSI escape sequences: adds ENABLE_VIRTUAL_TERMINAL_PROCESSING
        /// to the standard output's console mode. Failures are ignored (the output then stays plain).
        /// </summary>
        public static unsafe void EnableVirtualTerminalProcessing()
        {
            void* hOut = Module1.GetStdHandle(STD_OUTPUT_HANDLE);
            uint mode;
            if (Module1.GetConsoleMode(hOut, &mode) == 0) return;
            Module1.SetConsoleMode(hOut, mode | ENABLE_VIRTUAL_TERMINAL_PROCESSING);
        }
    }
}
