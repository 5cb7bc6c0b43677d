// Stand-in for the platform's common library (CommonLib), which is not to be had: only the
// members that DllSystemMan calls, written from its callers.
using System;
using System.Collections.Generic;

namespace CommonLib
{
    /// <summary>
    /// manager (requester) types
    /// </summary>
    public enum MAN_TYPE
    {
    }

    public enum STREAM_TYPE
    {
        STREAM_TYPE_PLAYBACK = 2,
    }

    public static class ERROR_CODE
    {
        public const int SUCCESS = 0;
    }

    public static class Win32API
    {
        /// <summary>
        /// milliseconds since the system started
        /// </summary>
        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount;
        }
    }

    public class RequestObj
    {
        public List<object> m_lstData = new List<object>();

        // manager types the request passed through, the last one on top
        public Stack<MAN_TYPE> m_stkManType = new Stack<MAN_TYPE>();

        public MAN_TYPE PeekLastManType()
        {
            return m_stkManType.Peek();
        }
    }
}

namespace CommonLib.Control
{
    public class SearchAuthority
    {
        public Guid ParentUuid { get; set; }
        public STREAM_TYPE m_nStreamType;
    }
}

namespace CommonLib.IManager
{
    public class BaseFormMan
    {
    }
}
