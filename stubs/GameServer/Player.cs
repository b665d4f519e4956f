// Stand-in for the game's servers: a player's state, kept in memory.
namespace GameServer
{
    public partial class Player
    {
        public Player(string deviceId, int number)
        {
            DeviceId = deviceId;
            Id = number.ToString();
            Uid = "uid" + number;
        }

        public string DeviceId { get; }
        public string Id { get; }
        public string Uid { get; }
        public string Name { get; set; } = string.Empty;
        public string Avatar { get; set; } = "0";
        public int Shield { get; set; }
        public int Color { get; set; }
        public long Gold { get; set; } = 1000;
        public int Spins { get; set; } = 50;
        public int Level { get; set; } = 1;
        public int Eggs { get; set; }

        /// <summary>The player's choices have been saved (savePlayerData, which the first tutorial's steps send).</summary>
        public bool DataSaved { get; set; }
    }
}
