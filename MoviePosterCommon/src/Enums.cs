namespace MoviePosterCommon
{
    // The code spells several of these names more than one way; spellings of the same thing
    // share a value, and the names used together in one switch keep distinct values.
    public enum PosterDisplayHeader
    {
        // The default: no header chosen by the user, so the poster's own header is shown
        // (CustomData.cs, MainWindow.xaml.cs, processModule.NowPlayingPages.cs). An empty nfo header reads as
        // UNDEFINED and an unknown web header as AUTODETECT; both mean the same.
        None,
        NONE = None,
        PDNone = None,
        UNDEFINED = None,
        AUTODETECT = None,
        NowPlaying,
        NOW_PLAYING = NowPlaying,
        Now_Playing = NowPlaying,
        PDNowRunning = NowPlaying,
        Playing = NowPlaying,
        ComingSoon,
        COMING_SOON = ComingSoon,
        Coming_Soon = ComingSoon,
        Comingsoon = ComingSoon,
        PDComingSoon = ComingSoon,
        Featuring,
        FEATURING = Featuring,
        PDFeaturing = Featuring,
        Welcome,
        WELCOME = Welcome,
        WELOCOME = Welcome,
        PDWelcome = Welcome,
        Boxoffice,
        BOX_OFFICE = Boxoffice,
        Concessions,
        CONCESSIONS = Concessions,
        Concession = Concessions,
        MovieNight,
        MOVIE_NIGHT = MovieNight,
        CustomImage,
        CUSTOM = CustomImage,
        USER_HEADER = CustomImage,
        PDCustomImage = CustomImage,
        PDCustomText,
        FeaturePresentation,
        FoodCourt,
        DuringMovie,
        Blank,
        CACHE,
        CACHE_HEADER = CACHE,
        DETAILED,
        post,
        backgroundMedia,
        MoviePosterDisplay,
        NotPlaying,
        notRated,
        Random,
        similar,
        Sonarr,
        Theater,
        Title,
        Trailer,
        trivia,
        userPoster,
        userPosterTrivia
    }

    public enum PosterDisplayMediaType
    {
        // The default: a poster read from the cache gets its type from its id when its file names none.
        UNDEFINED,
        Unknown = UNDEFINED,
        MOVIE,
        Movie = MOVIE,
        movie = MOVIE,
        MOVIE3D,
        TV,
        TVShow = TV,
        Episode = TV,
        TvShowsEpisode = TV,
        GAME,
        game = GAME,
        Audio,
        TRIVIA,
        Trivia = TRIVIA,
        USER_DEFINED,
        Theater,
        Theatre = Theater,
        Upcoming,
        playing
    }

    public enum PosterDisplayTrailerType
    {
        blank,
        file,
        LOCAL_FILE = file,
        LocalFile = file,
        Local = file,
        YOUTUBE,
        YouTubeLink = YOUTUBE,
        YoutubeStream = YOUTUBE,
        Internet = YOUTUBE,
        Streaming = YOUTUBE,
        cloud,
        Movie,
        TVShow
    }
}
