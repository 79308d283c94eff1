namespace fanartTV
{
    /// <summary>
    /// Type of image
    /// </summary>
    public struct Type
    {
        /// <summary>
        /// These values go straight into the request path in getMovieData_old, as the segment after
        /// the json segment. The fields are static and not readonly, so reassigning one changes it
        /// for every caller in the process.
        /// </summary>
        public static string all = "all";
        
        /// <summary>
        /// Movie Logo
        /// </summary>
        public static string movielogo = "movielogo";

        /// <summary>
        /// Movie Art
        /// </summary>
        public static string movieart = "movieart";

        /// <summary>
        /// Movie Background
        /// </summary>
        public static string moviebackground = "moviebackground";

        /// <summary>
        /// HD Clear Logo
        /// </summary>
        public static string hdmovielogo = "hdmovielogo";

        /// <summary>
        /// HD Clear Art
        /// </summary>
        public static string hdmovieclearart = "hdmovieclearart";

        /// <summary>
        /// Movie Banner
        /// </summary>
        public static string moviebanner = "moviebanner";

        /// <summary>
        /// Movie Thumb
        /// </summary>
        public static string moviethumb = "moviethumb";

        /// <summary>
        /// Movie Disc
        /// </summary>
        public static string moviedisc = "moviedisc";
    }
}
