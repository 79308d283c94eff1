/*
 * Declares an About class whose constructor does nothing.
 */
using MediaPlayerInterface;

namespace MoviePoster
{
    class About
    {

        public About()
        {

        }
    }
}
