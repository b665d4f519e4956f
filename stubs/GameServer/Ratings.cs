// Stand-in for the game's servers: the tournament commands and the rating server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Web;

namespace GameServer
{
    public partial class Player
    {
        public bool TournamentEngaged { get; set; }
        public int TournamentPoints { get; set; }
        public int TournamentGold { get; set; }
        public int TournamentSilver { get; set; }
        public int TournamentBronze { get; set; }
    }

    public partial class Server
    {
        private const int TournamentMax = 10;

        /// <summary>
        /// The tournament being gathered, as the registration and the tournament table read it: its
        /// kind, whether the player is in, how many are in of how many, the seconds until it
        /// starts, and the prizes of the places.
        /// </summary>
        private JsonObject TournamentInfo(Player player)
        {
            return new JsonObject
            {
                ["tType"] = 1,
                ["status"] = player.TournamentEngaged,
                ["size"] = Players.Values.Count(p => p.TournamentEngaged),
                ["max"] = TournamentMax,
                ["tTime"] = 7200,
                ["prizes"] = new JsonObject
                {
                    ["gold"] = CupPrizes(1, 1, (5, 50000), (0, 100)),
                    ["silver"] = CupPrizes(2, 3, (5, 20000), (0, 50)),
                    ["bronze"] = CupPrizes(4, 10, (0, 20))
                }
            };
        }

        /// <summary>The places from minPlace to maxPlace win these prizes (type, count).</summary>
        private static JsonObject CupPrizes(int minPlace, int maxPlace, params (int type, int count)[] prizes)
        {
            return new JsonObject
            {
                ["minPlace"] = minPlace,
                ["maxPlace"] = maxPlace,
                ["prizes"] = new JsonArray(prizes.Select(p => (JsonNode)new JsonObject { ["type"] = p.type, ["count"] = p.count }).ToArray())
            };
        }

        [Command("tournamentsInfo")]
        private JsonArray TournamentsInfo(Player player, JsonArray args)
        {
            return Reply(("engageTournament", TournamentInfo(player)), ("engagedTournament", new JsonObject { ["engaged"] = player.TournamentEngaged }));
        }

        /// <summary>The player joins the tournament being gathered.</summary>
        [Command("engageTournament")]
        private JsonArray EngageTournament(Player player, JsonArray args)
        {
            player.TournamentEngaged = true;
            return TournamentsInfo(player, args);
        }

        /// <summary>
        /// The rating server: a form post whose "command" header names the list, after the path
        /// (rating/command). The lists hold every player, the current tournament's the players in
        /// it; a list inside "ratingList" goes as JSON text, as the client decodes it again. The
        /// friends' list holds the players whose Facebook id is in the posted "friends", and the
        /// player's own entry: for the special event's rating (which posts the event's "id") among
        /// them, for the players' rating under "my".
        /// </summary>
        [Route("rating")]
        private string Rating(string path, string body)
        {
            var form = HttpUtility.ParseQueryString(body);
            var me = Players.Values.FirstOrDefault(p => p.Uid == form["loginname"]);
            JsonObject answer;
            switch (path.Substring(path.IndexOf('/') + 1))
            {
                case "friendsrating":
                    var ids = (form["friends"] ?? string.Empty).Split(',').Select(id => id.Trim()).ToList();
                    var friends = Players.Values.Where(p => p.FacebookId != null && ids.Contains(p.FacebookId)).ToList();
                    if (form["id"] != null)
                    {
                        answer = new JsonObject { ["gameeventratings"] = new JsonObject { ["ratingList"] = Ratings(me == null ? friends : friends.Append(me), p => Rating(p, "progress", p.EventProgress)).ToJsonString() } };
                    }
                    else
                    {
                        answer = new JsonObject { ["friendratinglist"] = new JsonObject { ["ratings"] = Ratings(friends, p => Rating(p, "points", p.Level)), ["my"] = me == null ? null : Rating(me, "points", me.Level) } };
                    }
                    break;
                case "topratinglist":
                    answer = new JsonObject { ["ratinglist"] = new JsonObject { ["ratings"] = Ratings(Players.Values, p => Rating(p, "points", p.Level)) } };
                    break;
                case "gameeventratings":
                    answer = new JsonObject { ["gameeventratings"] = new JsonObject { ["ratingList"] = Ratings(Players.Values, p => Rating(p, "progress", p.EventProgress)).ToJsonString() } };
                    break;
                case "totaltournamentlist":
                    answer = new JsonObject
                    {
                        ["totaltournamentlist"] = new JsonObject
                        {
                            ["ratingList"] = Ratings(Players.Values, TournamentRating).ToJsonString(),
                            ["my"] = me == null ? null : TournamentRating(me)
                        }
                    };
                    break;
                case "nowtournamentlist":
                    answer = new JsonObject { ["nowtournamentlist"] = new JsonObject { ["ratingList"] = Ratings(Players.Values.Where(p => p.TournamentEngaged), TournamentRating).ToJsonString() } };
                    break;
                default:
                    return "[]";
            }

            return new JsonArray(answer).ToJsonString();
        }

        private static JsonArray Ratings(IEnumerable<Player> players, Func<Player, JsonObject> rating)
        {
            return new JsonArray(players.Select(p => (JsonNode)rating(p)).ToArray());
        }

        private static JsonObject Rating(Player player, string scoreName, int score)
        {
            return new JsonObject
            {
                ["playerName"] = player.Name,
                ["loginName"] = player.Uid,
                ["avatar"] = player.Avatar,
                ["shield"] = player.Shield,
                [scoreName] = score
            };
        }

        private static JsonObject TournamentRating(Player player)
        {
            var rating = Rating(player, "points", player.Level);
            rating["gold"] = player.TournamentGold;
            rating["silver"] = player.TournamentSilver;
            rating["copper"] = player.TournamentBronze;
            rating["tournamentPoints"] = player.TournamentPoints;
            return rating;
        }
    }
}
