/*
 * Defines an immutable protobuf command that carries a confirmed port screen request over the
 * network. Parties and ships are reduced to uint handles, and the hero, clan and party are reduced
 * to string ids. Rename, upgrade and figurehead choices travel as small data structs. Peers can
 * rebuild the request from the handles and ids.
 */
using Common.Messaging;
using Coop.Naval.PortScreen.Data;
using NavalDLC.ViewModelCollection.Port.PortScreenHandlers;
using ProtoBuf;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Naval;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace Coop.Naval.PortScreen.Messages
{
    /// <summary>
    /// SkipConstructor makes protobuf-net fill the readonly fields straight from the wire without
    /// running the constructor, which is why the fields can stay readonly.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    internal readonly struct NetworkPortScreenChangesRequested : ICommand
    {
        /// <summary>
        /// The member numbers identify each field on the wire, so both peers must use the same
        /// numbering; renumbering breaks messages between them.
        /// </summary>
        [ProtoMember(1)]
        public readonly PortScreenMode Mode;

        /// <summary>
        /// Handle of the right-hand party on the screen, paired with the left one below.
        /// </summary>
        [ProtoMember(2)]
        public readonly uint RightOwnerHandle;

        [ProtoMember(3)]
        public readonly uint LeftOwnerHandle;

        /// <summary>
        /// Ids rather than object references, since game objects cannot be serialized directly.
        /// </summary>
        [ProtoMember(4)]
        public readonly string MainHeroId;
        [ProtoMember(5)]
        public readonly string PlayerClanId;
        [ProtoMember(6)]
        public readonly string MainPartyId;

        /// <summary>
        /// The ship lists hold packed uint handles in place of Ship objects.
        /// </summary>
        [ProtoMember(7)]
        public readonly MBReadOnlyList<uint> PackedShipsToBuy;
        [ProtoMember(8)]
        public readonly MBReadOnlyList<uint> PackedShipsToSell;
        [ProtoMember(9)]
        public readonly MBReadOnlyList<uint> PackedShipsToRepair;
        [ProtoMember(10)]
        public readonly MBReadOnlyList<ShipRenameData> PackedShipsToRename;
        [ProtoMember(11)]
        public readonly MBReadOnlyList<ShipUpgradePieceData> PackedSelectedShipPieces;
        [ProtoMember(12)]
        public readonly MBReadOnlyList<ShipFigureheadData> PackedSelectedFigureheads;
        [ProtoMember(13)]
        public readonly MBReadOnlyList<uint> PackedShipsToSend;

        /// <summary>
        /// Copies each argument into its field unchanged, with no validation or conversion.
        /// </summary>
        public NetworkPortScreenChangesRequested(
            PortScreenMode mode,
            uint rightOwnerHandle,
            uint leftOwnerHandle,
            string mainHeroId,
            string playerClanId,
            string mainPartyId,
            MBReadOnlyList<uint> packedShipsToBuy,
            MBReadOnlyList<uint> packedShipsToSell,
            MBReadOnlyList<uint> packedShipsToRepair,
            MBReadOnlyList<ShipRenameData> packedShipsToRename,
            MBReadOnlyList<ShipUpgradePieceData> packedSelectedShipPieces,
            MBReadOnlyList<ShipFigureheadData> packedSelectedFigureheads,
            MBReadOnlyList<uint> packedShipsToSend)
        {
            Mode = mode;
            RightOwnerHandle = rightOwnerHandle;
            LeftOwnerHandle = leftOwnerHandle;
            MainHeroId = mainHeroId;
            PlayerClanId = playerClanId;
            MainPartyId = mainPartyId;
            PackedShipsToBuy = packedShipsToBuy;
            PackedShipsToSell = packedShipsToSell;
            PackedShipsToRepair = packedShipsToRepair;
            PackedShipsToRename = packedShipsToRename;
            PackedSelectedShipPieces = packedSelectedShipPieces;
            PackedSelectedFigureheads = packedSelectedFigureheads;
            PackedShipsToSend = packedShipsToSend;
        }
    }
}
