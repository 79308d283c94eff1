namespace fanartTV
{
    /// <summary>
    /// Sort type of images
    /// </summary>
    public struct Sort
    {
        /// <summary>
        /// Most Popular
        /// </summary>
        public static string mostPopular = "1";

        /// <summary>
        /// Newest First
        /// </summary>
        public static string newestFirst = "2";

        /// <summary>
        /// Oldest First
        /// </summary>
        public static string oldestFirst = "3";
    }
}
