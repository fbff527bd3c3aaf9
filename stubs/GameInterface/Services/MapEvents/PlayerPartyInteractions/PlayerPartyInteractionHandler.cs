// Stand-in for the coop framework's meetings of two players' parties on the server. A request opens
// a session and asks the responder; his client's notice that the prompt is shown puts the
// initiator to wait; the responder answers Leave, or accepts, which for a hostile demand starts the
// battle. Each phase is sent to the player it concerns, and the end to both.
using Common.Messaging;
using Common.Network;
using GameInterface.Services.MapEvents.PlayerPartyInteractions.Messages;
using GameInterface.Services.ObjectManager;
using GameInterface.Services.Players;
using LiteNetLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;

namespace GameInterface.Services.MapEvents.PlayerPartyInteractions
{
    public class PlayerPartyInteractionHandler : IHandler
    {
        public static readonly string[] ResponderOptions = ["Accept", "Leave"];

        private readonly IObjectManager objectManager;
        private readonly IPlayerManager playerManager;
        private readonly INetwork network;
        private readonly Dictionary<string, PlayerPartyInteractionSession> sessionsById = new Dictionary<string, PlayerPartyInteractionSession>();
        private readonly Dictionary<string, string> sessionsByPartyId = new Dictionary<string, string>();

        public PlayerPartyInteractionHandler(IObjectManager objectManager, IPlayerManager playerManager, INetwork network)
        {
            this.objectManager = objectManager;
            this.playerManager = playerManager;
            this.network = network;
        }

        // False when either party is unknown or already meeting someone.
        public bool TryStartSession(string tag, NetworkPlayerPartyInteractionRequested proposal, float predictedTime, Action<PlayerPartyInteractionSession> configure)
        {
            if (sessionsByPartyId.ContainsKey(proposal.AttackerId) || sessionsByPartyId.ContainsKey(proposal.DefenderId)
                || !objectManager.TryGetObject(proposal.AttackerId, out MobileParty initiator) || !objectManager.TryGetObject(proposal.DefenderId, out MobileParty responder))
                return false;
            var session = new PlayerPartyInteractionSession
            {
                SessionId = Guid.NewGuid().ToString("N"),
                Proposal = proposal.Proposal,
                IsHostile = AreHostile(initiator.Party, responder.Party),
                InitiatorPartyId = proposal.AttackerId,
                ResponderPartyId = proposal.DefenderId,
                InitiatorName = initiator.LeaderHero?.Name?.ToString(),
                ResponderName = responder.LeaderHero?.Name?.ToString(),
                InitiatorPeer = PeerOf(initiator.LeaderHero),
                ResponderPeer = PeerOf(responder.LeaderHero),
            };
            configure?.Invoke(session);
            sessionsById[session.SessionId] = session;
            sessionsByPartyId[session.InitiatorPartyId] = sessionsByPartyId[session.ResponderPartyId] = session.SessionId;
            SendResponderState(session, proposal.Proposal == PlayerPartyInteractionProposal.HostileDemand ? PlayerPartyInteractionState.HostileDemandPending : PlayerPartyInteractionState.ProposalPending,
                proposal.Proposal, ResponderOptions, predictedTime);
            return true;
        }

        private NetPeer PeerOf(Hero hero)
        {
            NetPeer peer = null;
            return hero != null && playerManager.TryGetPlayer(hero, out var player) && playerManager.TryGetPeer(player.ControllerId, out peer) ? peer : null;
        }

        public void SendResponderState(PlayerPartyInteractionSession session, PlayerPartyInteractionState stateCode, PlayerPartyInteractionProposal proposalCode, string[] options, float predictedTime)
        {
            network.Send(session.ResponderPeer, new NetworkPlayerPartyInteractionState(session.SessionId, stateCode, proposalCode, options, predictedTime));
        }

        public void SendInitiatorState(PlayerPartyInteractionSession session, PlayerPartyInteractionState stateCode, PlayerPartyInteractionProposal proposalCode, string[] options, float predictedTime)
        {
            network.Send(session.InitiatorPeer, new NetworkPlayerPartyInteractionState(session.SessionId, stateCode, proposalCode, options, predictedTime));
        }

        public void Handle_NetworkPlayerPartyInteractionShown(MessagePayload<NetworkPlayerPartyInteractionShown> payload)
        {
            if (sessionsById.TryGetValue(payload.What.SessionId, out var session))
                SendInitiatorState(session, PlayerPartyInteractionState.WaitingForResponse, session.Proposal, [], 0f);
        }

        public void HandleResponderOption(PlayerPartyInteractionSession session, string tag)
        {
            EndSession(session, tag == "Leave" ? PlayerPartyInteractionOutcome.Left
                : session.Proposal == PlayerPartyInteractionProposal.Trade ? PlayerPartyInteractionOutcome.TradeAccepted : PlayerPartyInteractionOutcome.HostileDemandAccepted, null);
        }

        public void EndSession(PlayerPartyInteractionSession session, PlayerPartyInteractionOutcome reason, string activeMenu)
        {
            if (!sessionsById.Remove(session.SessionId))
                return;
            sessionsByPartyId.Remove(session.InitiatorPartyId);
            sessionsByPartyId.Remove(session.ResponderPartyId);
            if (reason == PlayerPartyInteractionOutcome.HostileDemandAccepted
                && objectManager.TryGetObject(session.InitiatorPartyId, out PartyBase attacker) && objectManager.TryGetObject(session.ResponderPartyId, out PartyBase defender))
            {
                var battle = new MapEvent(MapEvent.BattleTypes.FieldBattle);
                attacker.MapEventSide = battle.AttackerSide;
                defender.MapEventSide = battle.DefenderSide;
            }
            var ended = new NetworkPlayerPartyInteractionEnded(session.SessionId, reason, activeMenu);
            network.Send(session.InitiatorPeer, ended);
            network.Send(session.ResponderPeer, ended);
        }

        public static bool AreHostile(PartyBase party1, PartyBase party2) =>
            party1.MapFaction != null && party2.MapFaction != null && FactionManager.IsAtWarAgainstFaction(party1.MapFaction, party2.MapFaction);
    }
}
