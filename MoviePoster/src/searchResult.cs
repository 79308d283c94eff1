/*
 * Plain data record of a search hit: type, id, title and image strings.
 */
namespace MoviePoster
{
    public class searchResult
    {
        public string type { get; set; }
        public string id { get; set; }
        public string title { get; set; }
        public string image { get; set; }
    }
}
