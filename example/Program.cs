/*
 * Drives DllSystemMan the way the platform would, printing each answer to the console. It
 * registers three channel agents on two media gateways with a DeviceAuthStatus, then sends a fixed
 * sequence of token requests to two of them. It then lists the tokens, deletes them and removes
 * one agent. Last, it binds four static methods to the callback delegate types and invokes each.
 * The steps run in order because each request's result depends on the tokens and Authority left by
 * the ones before it.
 */
using System;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;

namespace DllSystemMan.Example
{
    /// <summary>
    /// Does the platform's part: registers channel agents, sends requests to them and binds the
    /// callback delegates, printing what DllSystemMan answers.
    /// </summary>
    class Program
    {
        /// <summary>
        /// MAN_TYPE names no members and STREAM_TYPE names only playback, so the live stream and
        /// both requesters are cast from plain numbers.
        /// </summary>
        private const STREAM_TYPE STREAM_LIVE = (STREAM_TYPE)1;
        private const MAN_TYPE MAN_VIEWER = (MAN_TYPE)1;
        private const MAN_TYPE MAN_CONTROLLER = (MAN_TYPE)2;

        /// <summary>
        /// Only GetNextMediaID touches this counter. It starts at 0, so the first call returns 1.
        /// </summary>
        private static uint m_nMediaID;

        /// <summary>
        /// Builds a new RequestObj for each call, so every token keeps its own request. The result
        /// code that AddToken returns is printed under the label strWhat.
        /// </summary>
        static void AddToken(AuthAgent agent, Guid parent_uuid, STREAM_TYPE nStreamType, MAN_TYPE nReqMan, string strWhat)
        {
            // a request carries a SearchAuthority first and the requester on top of its stack
            RequestObj ReqObj = new RequestObj();
            ReqObj.m_lstData.Add(new SearchAuthority { ParentUuid = parent_uuid, m_nStreamType = nStreamType });
            // The requester goes on top of the stack, where RequestObj.PeekLastManType reads it.
            ReqObj.m_stkManType.Push(nReqMan);
            Console.WriteLine("AddToken, {0}: {1}", strWhat, agent.AddToken(ref ReqObj));
        }

        static void PrintCounts(DeviceAuthStatus status, Guid mg1, Guid mg2)
        {
            Console.WriteLine("agents per media gateway: mg1 {0}, mg2 {1}",
                status.GetAgentCountPerMediaGateway(mg1), status.GetAgentCountPerMediaGateway(mg2));
        }

        static uint GetNextMediaID() { return ++m_nMediaID; }
        static void Close() { Console.WriteLine("Dele_Close called"); }
        static void UpdateMousetick() { Console.WriteLine("Dele_updateMousetick called"); }
        /// <summary>
        /// nManType is ignored, so every call returns a plain BaseFormMan.
        /// </summary>
        static BaseFormMan CreateViewMan(MAN_TYPE nManType) { return new BaseFormMan(); }

        static void Main()
        {
            Guid mg1 = Guid.NewGuid(), mg2 = Guid.NewGuid(), parent_uuid = Guid.NewGuid();
            DeviceAuthStatus status = new DeviceAuthStatus();
            AuthAgent cam1 = new AuthAgent(Guid.NewGuid(), mg1, false);
            AuthAgent cam2 = new AuthAgent(Guid.NewGuid(), mg1, true);     // async playback
            AuthAgent cam3 = new AuthAgent(Guid.NewGuid(), mg2, false);
            // This prints mg1 2 and mg2 1, because the agent with the empty uuid is not counted.
            foreach (AuthAgent agent in new[] { cam1, cam2, cam3, new AuthAgent(Guid.Empty, mg2, false) })
                status.AddAuthAgent(agent);     // the empty uuid is skipped
            PrintCounts(status, mg1, mg2);

            // AuthTests expects these six calls to print 0, 1052, 17, 1051, 0 and 0 in turn. The
            // live stream ends with one token on cam1; the playback stream ends with two tokens on
            // cam2.
            AddToken(cam1, parent_uuid, STREAM_LIVE, MAN_VIEWER, "grant");
            AddToken(cam1, parent_uuid, STREAM_LIVE, MAN_VIEWER, "repeat");
            // Setting Authority also stamps Tick with the current tick count. The next identical
            // request is therefore answered with 17 instead of 1052.
            cam1.Authority = 1;
            AddToken(cam1, parent_uuid, STREAM_LIVE, MAN_VIEWER, "repeat under control authority");
            AddToken(cam1, parent_uuid, STREAM_LIVE, MAN_CONTROLLER, "stream held by the other requester");
            AddToken(cam2, parent_uuid, STREAM_TYPE.STREAM_TYPE_PLAYBACK, MAN_VIEWER, "playback on the async agent");
            AddToken(cam2, parent_uuid, STREAM_TYPE.STREAM_TYPE_PLAYBACK, MAN_CONTROLLER, "shared playback on the async agent");

            foreach (AuthAgent agent in new[] { cam1, cam2 })
                foreach (AuthAgent.AuthToken token in agent.GetTokenList())
                    Console.WriteLine("token: stream {0}, requester {1}, async {2}, tick {3}, authority {4}",
                        token.m_nStreamType, token.m_nReqMan, agent.AsyncPlayback, agent.Tick, agent.Authority);

            // The first delete removes the controller's playback token and returns 0. The repeat
            // finds no match and returns 65535.
            Console.WriteLine("DeleteToken: {0}", cam2.DeleteToken(parent_uuid, STREAM_TYPE.STREAM_TYPE_PLAYBACK, MAN_CONTROLLER));
            Console.WriteLine("DeleteToken, no such token: {0}", cam2.DeleteToken(parent_uuid, STREAM_TYPE.STREAM_TYPE_PLAYBACK, MAN_CONTROLLER));

            // the controller reconnected
            cam1.DeleteAllToken();
            // DeleteAllToken empties the list and also resets Authority to 0, so this prints 0 and
            // 0.
            Console.WriteLine("after DeleteAllToken: {0} tokens, authority {1}", cam1.GetTokenCount(), cam1.Authority);

            status.DeleteAuthAgent(cam3.m_Uuid);
            // After cam3 is removed, this prints mg1 2 and mg2 0.
            PrintCounts(status, mg1, mg2);

            // Each method group converts to the matching delegate type. Invoking a delegate calls
            // the static method behind it, so the first prints 1 and the last prints BaseFormMan.
            DeleGetNextMediaID deleGetNextMediaID = GetNextMediaID;
            Dele_Close deleClose = Close;
            Dele_updateMousetick deleUpdateMousetick = UpdateMousetick;
            Dele_CreateViewMan deleCreateViewMan = CreateViewMan;
            Console.WriteLine("DeleGetNextMediaID: {0}", deleGetNextMediaID());
            deleClose();
            deleUpdateMousetick();
            Console.WriteLine("Dele_CreateViewMan: {0}", deleCreateViewMan(MAN_VIEWER).GetType().Name);
        }
    }
}
