using MoviePosterCommon;
using Xunit;

namespace Tests.Plugins007
{
    public class PosterDisplayObjectTests
    {
        [Fact]
        public void DefaultFlagsFillOnlyWhatIsMissing()
        {
            var pdo = new PosterDisplayObject { resolution = "1080", audioCodec = "" };
            pdo.applyDefaultFlags("720", "dts", "2.35");
            Assert.Equal("1080", pdo.resolution);
            Assert.Equal("dts", pdo.audioCodec);
            Assert.Equal("2.35", pdo.aspectRatio);
        }

        [Fact]
        public void RottenTomatoesRatingsFollowTheScores()
        {
            var pdo = new PosterDisplayObject { RTcriticScore = "59%", RTaudienceScore = "60" };
            pdo.updateRottenTomatoesInfo();
            Assert.Equal("Rotten", pdo.RTcriticRating);
            Assert.Equal("Upright", pdo.RTaudienceRating);
        }

        [Fact]
        public void InfoTicketGetsItsPlotFromTheOutline()
        {
            var pdo = new PosterDisplayObject { plotOutline = "A crew meets something." };
            pdo.updatePlotInfo();
            Assert.Equal("A crew meets something.", pdo.plot);
        }
    }
}
