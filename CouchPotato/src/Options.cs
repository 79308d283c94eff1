/*
 * Named string values for image categories and sort orders. They are static fields, not constants,
 * so any code can reassign them. Inside this namespace the name Type resolves to this struct, not
 * System.Type.
 */
namespace CouchPotato
{
    public struct Type
    {
        public static string all = "all";

        public static string movielogo = "movielogo";
        public static string movieart = "movieart";
        public static string moviebackground = "moviebackground";

        public static string hdmovielogo = "hdmovielogo";
        public static string hdmovieclearart = "hdmovieclearart";
        public static string moviebanner = "moviebanner";

        public static string moviethumb = "moviethumb";
        public static string moviedisc = "moviedisc";
    }

    public struct Sort
    {
        /// <summary>
        /// Sort orders are numeric codes 1 to 3, held as strings.
        /// </summary>
        public static string mostPopular = "1";
        public static string newestFirst = "2";
        public static string oldestFirst = "3";
    }
}
