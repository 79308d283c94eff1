/*
 * Holds the switches, page counts, frequencies, path and folder lists that pick which poster and
 * trivia sources are used. Because it is a struct, default(Sources) leaves every flag false, every
 * count zero and the path and both lists null.
 */
using System.Collections.Generic;

namespace MoviePoster
{
    public partial class PosterController
    {
        public partial struct Sources
        {
            public bool useCustomList { get; set; }
            public bool enableSourceCache { get; set; }
            public bool enableSourceRedbox { get; set; }
            public bool enableSourceCouchPotato { get; set; }
            public bool enableSourceTMDB { get; set; }
            public bool enableSourceTmdbTopRated { get; set; }
            public bool enableSourceTmdbUpcoming { get; set; }
            public bool enableSourceTmdbNowPlaying { get; set; }
            public bool enableSourceTmdbPopular { get; set; }
            public int tmdbTopRatedPages { get; set; }
            public int tmdbUpcomingPages { get; set; }
            public int tmdbNowPlayingPages { get; set; }
            public int tmdbPopularPages { get; set; }
            public bool enableCustomPosters { get; set; }
            public string customPostersPath { get; set; }
            public int customPostersFrequency { get; set; }
            public bool enableTrivia { get; set; }
            public bool enableTriviaSubfolders { get; set; }
            public int triviaFrequency { get; set; }
            /// <summary>
            /// Copying a Sources copies the flags and numbers, but not this list or
            /// activeCustomLists. Every copy refers to the same List object, so a change to its
            /// items shows through all of them.
            /// </summary>
            public List<string> triviaFolders { get; set; }
            public bool enableSourcePluginLibrary { get; set; }
            public List<string> activeCustomLists { get; set; }
        }
    }
}
