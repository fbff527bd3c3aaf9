// Stand-in for the coop framework's player: the hero that the player controls, by id.
namespace GameInterface.Services.Players.Data
{
    public sealed class Player
    {
        public Player(string heroId)
        {
            HeroId = heroId;
        }

        public string HeroId { get; }

        // The id the player connects under.
        public string ControllerId { get; set; }

        // The clan of the player's hero, by id.
        public string ClanId { get; set; }

        // The party the player leads, by id.
        public string MobilePartyId { get; set; }
    }
}
