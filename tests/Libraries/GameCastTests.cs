/*
 * Checks that GameCast.Client reads games out of the NFL bottomline feed, which a StandIn answers
 * for the full feed URL.
 */
using Xunit;

namespace Tests.Libraries
{
    public class GameCastTests : System.IDisposable
    {
        readonly StandIn web = new StandIn();

        public void Dispose() => web.Dispose();

        [Fact]
        public void GetGameList_reads_the_games_of_the_bottomline_feed()
        {
            // The header and the game without a gameId link are not games.
            web.Answer("http://sports.espn.go.com/nfl/bottomline/scores", "&nfl_s_delay=120"
                + "&nfl_s_left1=Dallas%2024%20%20%20^Washington%2017%20(FINAL)&nfl_s_right1_count=0&nfl_s_url1=http://sports.espn.go.com/nfl/boxscore?gameId=401127863"
                + "&nfl_s_left2=Denver%20at%20Miami%20(TBA)&nfl_s_right2_count=0"
                + "&nfl_s_left3=Chicago%2010%20%20%20^Detroit%203%20(Q2)&nfl_s_right3_count=0&nfl_s_url3=http://sports.espn.go.com/nfl/game?gameId=401127870"
                + "&nfl_s_count=3&nfl_s_loaded=true");

            // "nfl" chooses the feed and the nfl_s_ key prefix.
            var games = new GameCast.Client().getGameList("nfl");

            Assert.Equal(2, games.Count);
            // The summary is the URL-decoded left text with '^' dropped, so "%20%20%20^" leaves
            // three spaces.
            Assert.Equal("Dallas 24   Washington 17 (FINAL)", games[0].summary);
            // game_id is the gameId value of the entry's link, whether boxscore or game.
            Assert.Equal("401127863", games[0].game_id);
            Assert.Equal("Chicago 10   Detroit 3 (Q2)", games[1].summary);
            Assert.Equal("401127870", games[1].game_id);
        }
    }
}
