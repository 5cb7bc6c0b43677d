using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonLib;
using CommonLib.Control;

namespace DllSystemMan
{
    /// <summary>
    /// Holds the request tokens and current authority of one channel, identified by m_Uuid and
    /// grouped under gateway m_MgUuid.
    /// </summary>
    class AuthAgent
    {
        public Guid m_MgUuid = Guid.Empty;
        public Guid m_Uuid = Guid.Empty;

        public class AuthToken
        {
            public Guid m_ParentUuid = Guid.Empty;
            public STREAM_TYPE m_nStreamType;
            public MAN_TYPE m_nReqMan;

            public RequestObj m_ReqObj;

            /// <summary>
            /// Parent uuid and stream type are filled only when the first data item is a
            /// SearchAuthority; otherwise they stay Guid.Empty and the enum default.
            /// </summary>
            public AuthToken(ref RequestObj ReqObj)
            {
                if (ReqObj.m_lstData.Count > 0 && ReqObj.m_lstData[0].GetType() == typeof(SearchAuthority))
                {
                    m_ParentUuid = ((SearchAuthority)ReqObj.m_lstData[0]).ParentUuid;
                    m_nStreamType = ((SearchAuthority)ReqObj.m_lstData[0]).m_nStreamType;
                }
                m_nReqMan = ReqObj.PeekLastManType();
                m_ReqObj = ReqObj;
            }
        }

        private List<AuthToken> m_lstToken = new List<AuthToken>();
        private bool m_bAsyncPlayback;
        private int m_nAuthority;
        private uint m_nTick;

        // constructor
        public AuthAgent(Guid uuid, Guid mg_uuid, bool bAsyncPlayback)
        {
            m_Uuid = uuid;
            m_MgUuid = mg_uuid;
            m_bAsyncPlayback = bAsyncPlayback;
        }

        #region public
        /// <summary>
        /// check validation before authority
        /// </summary>
        /// <param name="parent_uuid"></param>
        /// <param name="nStreamType"></param>
        /// <param name="nReqMan"></param>
        /// <returns></returns>
        private int CheckValidation(Guid parent_uuid, STREAM_TYPE nStreamType, MAN_TYPE nReqMan)
        {
            // Checks run in order: an exact duplicate token, then the async playback exemption,
            // then a stream held by another requester.
            lock (m_lstToken)
            {
                foreach (AuthToken token in m_lstToken)
                {
                    if (token.m_ParentUuid == parent_uuid && token.m_nStreamType == nStreamType && token.m_nReqMan == nReqMan)
                    {
                        // A repeated request for the same parent, stream and requester is refused,
                        // with a code that depends on whether control authority (1) is held.
                        if (m_nAuthority == 1)
                            return 17;
                        else
                            return 1052;
                    }
                }

                //단일 스트림 비동기 재생요청 조건
                if (m_bAsyncPlayback)
                {
                    // With async playback on, playback streams skip the conflict check below, so
                    // several requesters can share them.
                    if (nStreamType == STREAM_TYPE.STREAM_TYPE_PLAYBACK || (int)nStreamType == 2048)
                    {
                        return ERROR_CODE.SUCCESS;
                    }
                }

                foreach (AuthToken token in m_lstToken)
                {                    
                    // A stream type already held by a different requester is refused, whatever the
                    // parent uuid.
                    if (token.m_nStreamType == nStreamType && token.m_nReqMan != nReqMan)
                        return 1051;
                }
            }

            return ERROR_CODE.SUCCESS;
        }

        /// <summary>
        /// add session for one to one request
        /// </summary>
        /// <param name="ReqObj"></param>
        /// <returns></returns>
        public int AddToken(ref RequestObj ReqObj)
        {
            // Assumes the first data item is a SearchAuthority; an empty list or another type
            // throws here.
            SearchAuthority authObj = (SearchAuthority)ReqObj.m_lstData[0];
            int nResult = ERROR_CODE.SUCCESS;

            // The check and the insert sit under one lock so two requests cannot both pass
            // validation; the nested lock inside CheckValidation is re-entrant on the same thread.
            lock (m_lstToken)
            {
                // checking valid authority
                if ((nResult = CheckValidation(authObj.ParentUuid, authObj.m_nStreamType, ReqObj.PeekLastManType())) != ERROR_CODE.SUCCESS)
                    return nResult;

                // Validation already refuses an exact match, so this lookup finds nothing when
                // reached and a new token is added.
                AuthToken pToken = GetToken(authObj.ParentUuid, authObj.m_nStreamType, ReqObj.PeekLastManType());
                if (pToken == null)
                {
                    // add authority
                    pToken = new AuthToken(ref ReqObj);
                    m_lstToken.Add(pToken);
                }
                else
                {
                    // update : parent uuid, request man type
                    pToken.m_ParentUuid = authObj.ParentUuid;
                    pToken.m_nReqMan = ReqObj.PeekLastManType();
                }
            }
            return ERROR_CODE.SUCCESS;
        }

        /// <summary>
        /// delete session for one to one request
        /// </summary>
        /// <param name="parent_uuid"></param>
        /// <param name="nStreamType"></param>
        /// <param name="nReqMan"></param>
        /// <returns></returns>
        public int DeleteToken(Guid parent_uuid, STREAM_TYPE nStreamType, MAN_TYPE nReqMan)
        {
            lock (m_lstToken)
            {
                foreach (AuthToken token in m_lstToken)
                {
                    if (token.m_ParentUuid == parent_uuid && token.m_nStreamType == nStreamType && token.m_nReqMan == nReqMan)
                    {
                        // Removing during the foreach is safe only because the method returns
                        // right away.
                        m_lstToken.Remove(token);
                        return ERROR_CODE.SUCCESS;
                    }
                }
            }

            // Returned when no token matches all three keys.
            return 65535;
        }

        /// <summary>
        /// Controller가 재접속시 이전에 할당된 작업은 제어 할 수 없도록 토큰을 삭제 한다.
        /// </summary>
        /// <returns></returns>
        public int DeleteAllToken()
        {
            lock (m_lstToken)
            {
                // Resetting authority with the tokens means a reconnecting controller starts with
                // no rights over earlier work.
                m_nAuthority = 0;
                m_lstToken.Clear();
                return ERROR_CODE.SUCCESS;
            }
        }

        public List<AuthToken> GetTokenList()
        {
            List<AuthToken> lstToken = null;
            lock (m_lstToken)
            {
                // Callers get a snapshot, so iterating it cannot clash with concurrent adds or
                // removes.
                lstToken = m_lstToken.ToList();     // copy
            }

            return lstToken;    // return copy
        }

        /// <summary>
        /// find token one to one
        /// </summary>
        /// <param name="parent_uuid"></param>
        /// <param name="nStreamType"></param>
        /// <param name="nReqMan"></param>
        /// <returns></returns>
        public AuthToken GetToken(Guid parent_uuid, STREAM_TYPE nStreamType, MAN_TYPE nReqMan)
        {
            lock (m_lstToken)
            {
                foreach (AuthToken token in m_lstToken)
                {
                    if (token.m_ParentUuid == parent_uuid && token.m_nStreamType == nStreamType && token.m_nReqMan == nReqMan)
                        return token;
                }
            }
            return null;
        }

        public int GetTokenCount()
        {
            int nCount = 0;
            lock (m_lstToken)
            {
                nCount = m_lstToken.Count;
            }
            return nCount;
        }

        #endregion

        #region property
        public uint Tick
        {
            get
            {
                return m_nTick;
            }
        }

        /// <summary>
        /// 인증정보 : 0(보는중), 1(컨트롤중).. AUTH_INIT, AUTH_VIEW, AUTH_CONTROL
        /// </summary>
        public int Authority
        {
            get
            {
                return m_nAuthority;
            }
            set
            {
                // Every authority change, even to the same value, records the system tick count
                // read by Tick.
                m_nTick = Win32API.GetTickCount();
                m_nAuthority = value;
            }
        }

        public bool AsyncPlayback
        {
            get
            {
                return m_bAsyncPlayback;
            }
        }
        #endregion
    }
}
