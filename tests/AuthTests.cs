/*
 * xUnit tests that fix the observable behaviour of AuthAgent and DeviceAuthStatus. They cover the
 * codes AddToken and DeleteToken return, what a token holds, and that GetTokenList returns a
 * snapshot. They also check the Tick stamp that Authority sets, and the per-channel registry with
 * its per-gateway counts. Every test builds its own agents; only the Parent uuid and the constants
 * are shared.
 */
using System;
using CommonLib;
using CommonLib.Control;
using Xunit;

namespace DllSystemMan.Tests
{
    public class AuthTests
    {
        private static readonly Guid Parent = Guid.NewGuid();
        private const STREAM_TYPE Live = (STREAM_TYPE)1;
        private const MAN_TYPE ManA = (MAN_TYPE)1;
        private const MAN_TYPE ManB = (MAN_TYPE)2;

        // a request as the platform sends it: a SearchAuthority first, the requester on top
        private static RequestObj Request(Guid parent, STREAM_TYPE nStreamType, MAN_TYPE nReqMan)
        {
            RequestObj req = new RequestObj();
            req.m_lstData.Add(new SearchAuthority { ParentUuid = parent, m_nStreamType = nStreamType });
            req.m_stkManType.Push(nReqMan);
            return req;
        }

        /// <summary>
        /// Builds the RequestObj as a local so it can be passed by ref; callers need only the
        /// returned code.
        /// </summary>
        private static int Add(AuthAgent agent, Guid parent, STREAM_TYPE nStreamType, MAN_TYPE nReqMan)
        {
            RequestObj req = Request(parent, nStreamType, nReqMan);
            return agent.AddToken(ref req);
        }

        [Fact]
        public void AddToken_GrantsOrRefusesByTheValidationRules()
        {
            AuthAgent agent = new AuthAgent(Guid.NewGuid(), Guid.NewGuid(), false);
            Assert.Equal(ERROR_CODE.SUCCESS, Add(agent, Parent, Live, ManA));
            // The same parent, stream and requester a second time returns 1052 and stores nothing.
            Assert.Equal(1052, Add(agent, Parent, Live, ManA));
            agent.Authority = 1;
            // With Authority set, the same repeated request returns 17 instead.
            Assert.Equal(17, Add(agent, Parent, Live, ManA));
            // A second requester on a held live stream gets 1051, under both the same parent and a
            // new one. The count check below confirms that only the first grant was kept.
            Assert.Equal(1051, Add(agent, Parent, Live, ManB));
            Assert.Equal(1051, Add(agent, Guid.NewGuid(), Live, ManB));
            Assert.Equal(1, agent.GetTokenCount());

            // The named playback value and 2048 are both expected to allow sharing on an async
            // agent only.
            foreach (STREAM_TYPE playback in new[] { STREAM_TYPE.STREAM_TYPE_PLAYBACK, (STREAM_TYPE)2048 })
            {
                AuthAgent async = new AuthAgent(Guid.NewGuid(), Guid.NewGuid(), true);
                AuthAgent sync = new AuthAgent(Guid.NewGuid(), Guid.NewGuid(), false);
                foreach (AuthAgent a in new[] { async, sync })
                    Assert.Equal(ERROR_CODE.SUCCESS, Add(a, Parent, playback, ManA));
                // The async agent admits a second requester on the same playback stream and ends
                // with two tokens. The sync agent refuses the same request with 1051.
                Assert.Equal(ERROR_CODE.SUCCESS, Add(async, Parent, playback, ManB));
                Assert.Equal(2, async.GetTokenCount());
                Assert.Equal(1051, Add(sync, Parent, playback, ManB));
            }
        }

        [Fact]
        public void DeleteToken_NeedsAllThreeKeys_DeleteAllTokenResetsAuthority()
        {
            AuthAgent agent = new AuthAgent(Guid.NewGuid(), Guid.NewGuid(), false);
            Add(agent, Parent, Live, ManA);
            // Each call differs from the stored token in one key, and each returns 65535. Only the
            // exact parent, stream and requester delete the token.
            Assert.Equal(65535, agent.DeleteToken(Guid.NewGuid(), Live, ManA));
            Assert.Equal(65535, agent.DeleteToken(Parent, (STREAM_TYPE)3, ManA));
            Assert.Equal(65535, agent.DeleteToken(Parent, Live, ManB));
            Assert.Equal(ERROR_CODE.SUCCESS, agent.DeleteToken(Parent, Live, ManA));
            Assert.Null(agent.GetToken(Parent, Live, ManA));

            Add(agent, Parent, Live, ManA);
            Add(agent, Parent, (STREAM_TYPE)3, ManA);
            agent.Authority = 1;
            // DeleteAllToken removes both tokens and also sets Authority back to 0.
            Assert.Equal(ERROR_CODE.SUCCESS, agent.DeleteAllToken());
            Assert.Equal(0, agent.GetTokenCount());
            Assert.Equal(0, agent.Authority);
        }

        [Fact]
        public void Tokens_CarryTheirRequest_AndTheListIsACopy()
        {
            AuthAgent agent = new AuthAgent(Guid.NewGuid(), Guid.NewGuid(), false);
            RequestObj req = Request(Parent, Live, ManA);
            agent.AddToken(ref req);
            var lstToken = agent.GetTokenList();

            AuthAgent.AuthToken token = agent.GetToken(Parent, Live, ManA);
            Assert.Equal(Parent, token.m_ParentUuid);
            Assert.Equal(Live, token.m_nStreamType);
            Assert.Equal(ManA, token.m_nReqMan);
            // The token holds the very RequestObj instance that was passed by ref.
            Assert.Same(req, token.m_ReqObj);

            Add(agent, Parent, (STREAM_TYPE)3, ManA);
            agent.DeleteToken(Parent, Live, ManA);
            // The list taken before the add and delete still holds just the first token.
            // GetTokenList therefore returns a copy, not the live list.
            Assert.Equal(new[] { token }, lstToken);
            Assert.Equal(1, agent.GetTokenCount());
        }

        [Fact]
        public void Authority_StampsTheTickCount()
        {
            AuthAgent agent = new AuthAgent(Guid.NewGuid(), Guid.NewGuid(), true);
            uint before = Win32API.GetTickCount();
            agent.Authority = 1;
            // The stamp must lie between two tick readings taken either side of the set.
            Assert.InRange(agent.Tick, before, Win32API.GetTickCount());
            Assert.Equal(1, agent.Authority);
            Assert.True(agent.AsyncPlayback);
        }

        [Fact]
        public void DeviceAuthStatus_KeepsOneAgentPerChannel()
        {
            Guid uuid = Guid.NewGuid();
            DeviceAuthStatus status = new DeviceAuthStatus();
            AuthAgent skipped = new AuthAgent(Guid.Empty, Guid.NewGuid(), false);
            status.AddAuthAgent(skipped);
            // An agent with an empty uuid is not registered, so its gateway counts zero.
            Assert.Equal(0, status.GetAgentCountPerMediaGateway(skipped.m_MgUuid));

            AuthAgent agent = new AuthAgent(uuid, Guid.NewGuid(), true);
            // A second agent with the same uuid replaces the first, so GetAuthAgent returns the
            // later one.
            status.AddAuthAgent(new AuthAgent(uuid, Guid.NewGuid(), false));
            status.AddAuthAgent(agent);
            AuthAgent other = new AuthAgent(Guid.NewGuid(), Guid.NewGuid(), false);
            status.AddAuthAgent(other);
            Assert.Same(agent, status.GetAuthAgent(uuid));
            Assert.Null(status.GetAuthAgent(Guid.NewGuid()));

            // Deleting by uuid removes only that agent. ClearAllAuthAgent then removes the rest.
            status.DeleteAuthAgent(uuid);
            Assert.Null(status.GetAuthAgent(uuid));
            Assert.Same(other, status.GetAuthAgent(other.m_Uuid));
            status.ClearAllAuthAgent();
            Assert.Null(status.GetAuthAgent(other.m_Uuid));
        }

        [Fact]
        public void GetAgentCountPerMediaGateway_CountsOnlyThatGateway()
        {
            Guid mg1 = Guid.NewGuid(), mg2 = Guid.NewGuid();
            DeviceAuthStatus status = new DeviceAuthStatus();
            // mg1 is listed twice with fresh channel uuids, so both of its agents are counted.
            foreach (Guid mg in new[] { mg1, mg1, mg2 })
                status.AddAuthAgent(new AuthAgent(Guid.NewGuid(), mg, false));
            Assert.Equal(2, status.GetAgentCountPerMediaGateway(mg1));
            Assert.Equal(1, status.GetAgentCountPerMediaGateway(mg2));
            Assert.Equal(0, status.GetAgentCountPerMediaGateway(Guid.NewGuid()));
        }
    }
}
