using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using CommonLib;

namespace DllSystemMan
{
    /// <summary>
    /// Holds one AuthAgent per channel uuid; every access to the map goes through a lock on
    /// m_lstAgent.
    /// </summary>
    class DeviceAuthStatus
    {
        // constructor
        public DeviceAuthStatus()
        {
        }
        ~DeviceAuthStatus()
        {           
            // The finalizer empties the agent map, so agents are dropped only if this object is
            // collected.
            ClearAllAuthAgent();
        }

        // add Auth Agent per channel for authentication
        public void AddAuthAgent(AuthAgent agent)
        {
            try
            {
                // An agent with an empty uuid is ignored silently rather than stored under
                // Guid.Empty.
                if (agent.m_Uuid == Guid.Empty)
                    return;

                lock(m_lstAgent)
                {
                    // duplicated uuid remove
                    if (m_lstAgent.ContainsKey(agent.m_Uuid))
                        m_lstAgent.Remove(agent.m_Uuid);

                    // The remove above lets a re-added uuid replace the old agent instead of
                    // throwing on a duplicate key.
                    m_lstAgent.Add(agent.m_Uuid, agent);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[EXCEPTION] AuthProvider.AddAuthAgent : " + ex.Message);
            }
        }

        // get Auth Agent
        public AuthAgent GetAuthAgent(Guid uuid)
        {
            AuthAgent agent = null;
            try
            {
                lock (m_lstAgent)
                {
                    // Returns null when the uuid is not registered; callers must check for it.
                    m_lstAgent.TryGetValue(uuid, out agent);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[EXCEPTION] AuthProvider.GetAuthAgent : " + ex.Message);
            }
            return agent;
        }

        // delete Auth Agent
        public void DeleteAuthAgent(Guid uuid)
        {
            try
            {
                lock (m_lstAgent)
                {
                    // exist in list?
                    if (m_lstAgent.ContainsKey(uuid))
                        m_lstAgent.Remove(uuid);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[EXCEPTION] AuthProvider.DeleteAuthAgent : " + ex.Message);
            }
        }

        public void ClearAllAuthAgent()
        {
            lock (m_lstAgent)
            {
                m_lstAgent.Clear();
            }
        }

        /// <summary>
        /// get the number of agents per Media-Gateway
        /// </summary>
        /// <param name="mg_uuid"></param>
        /// <returns></returns>
        public int GetAgentCountPerMediaGateway(Guid mg_uuid)
        {
            try
            {
                lock (m_lstAgent)
                {
                    // Counts agents whose m_MgUuid matches; an unknown gateway gives 0.
                    List<KeyValuePair<Guid, AuthAgent>> lst_agent = m_lstAgent.Where(n => n.Value.m_MgUuid == mg_uuid).ToList();
                    // agent object not exist per mg
                    return (lst_agent == null) ? 0 : lst_agent.Count;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[EXCEPTION] ObjectStatus.GetAgentCountPerMediaGateway : " + ex.Message);
            }
            return 0;
        }

        // variable
        protected SortedList<Guid, AuthAgent> m_lstAgent = new SortedList<Guid, AuthAgent>();
    }
}
