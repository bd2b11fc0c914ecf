/*
 * Context nodes own unmanaged string memory and free it on Dispose or, when Dispose was never
 * called, in their finalizer. marshal_context collects such objects in a list and disposes the
 * disposable ones in list order when it is disposed. wchar_context_node copies a string into
 * unmanaged UTF-16 memory and writes that memory's address into the caller's pointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr.interop
{
    internal class context_node_base
    {
        public context_node_base()
        {
        }

        public static bool _Needs_Context = true;
    }

    internal unsafe class char_context_node : context_node_base, IDisposable
    {
        private sbyte* _ptr;

        private void Destroy()
        {
            Release();
        }

        private void Release()
        {
            // Hands the stored pointer to Module1.md.
            Module1.md((void*)_ptr);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~char_context_node()
        {
            Dispose(false);
        }
    }

    internal unsafe class wchar_context_node : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public wchar_context_node(char** _to_object, string _from_object)
        {
            // The caller's pointer stays valid only until this node is disposed or finalized.
            _ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)_ip.ToPointer();
        }

        private void Destroy()
        {
            Release();
        }

        private void Release()
        {
            // A zero handle means nothing is freed.
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~wchar_context_node()
        {
            Dispose(false);
        }
    }

    internal class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        private void DisposeCleanUpList()
        {
            // Entries that do not implement IDisposable are skipped.
            foreach (object value in _clean_up_list)
            {
                IDisposable disposable = value as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // With no finalizer on this class, cleanup happens only through an explicit Dispose.
            if (disposing)
            {
                DisposeCleanUpList();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class marshaler
        {
            public marshaler()
            {
            }
        }
    }
}
