/*
 * Turns an id and a length in seconds into a poster display object marked as a playing movie. The
 * id serves as its title, filename and id, and every descriptive text field is left empty or zero.
 */
using System;

using MediaPlayerInterface;

namespace ManualNowPlayingMediaInterface
{
    public static class pdoBuilder
    {
        public static MoviePosterCommon.PosterDisplayObject BuildPdo(string imdbid, double duration)
        {
            MoviePosterCommon.PosterDisplayObject thisPDO = new MoviePosterCommon.PosterDisplayObject();
            thisPDO.type = MoviePosterCommon.PosterDisplayMediaType.playing;
            thisPDO.type = MoviePosterCommon.PosterDisplayMediaType.movie;
            thisPDO.thumbnail = "";
            thisPDO.tagline = "";
            thisPDO.filename = imdbid;
            thisPDO.header = MoviePosterCommon.PosterDisplayHeader.Playing;
            thisPDO.title = imdbid;
            thisPDO.mpaaRating = "";
            thisPDO.aspectRatio = "";
            thisPDO.studio = "";
            thisPDO.audioCodec = "";
            thisPDO.audioChanels = 0;
            thisPDO.videoCodec = "";
            thisPDO.totalTime = duration;
            thisPDO.year = 0;
            thisPDO.trailerURL = "";
            thisPDO.resolution = "0";
            thisPDO.imdbid = imdbid;
            thisPDO.plot = "";
            thisPDO.motionPosterPath = "";
            thisPDO.ShowMotionPoster = false;
            // The length is rounded to whole seconds and formatted as a clock time from midnight,
            // so 5400 seconds gives the short time for 01:30, shown as 1:30 AM under an en-US
            // culture.
            TimeSpan t1 = new TimeSpan(0, 0, Convert.ToInt32(duration));
            thisPDO.runtime = new DateTime(t1.Ticks).ToShortTimeString();
            thisPDO.thumbnail = "";
            thisPDO.background = "";
            return thisPDO;
        }
    }
}
