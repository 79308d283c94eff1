/*
 * Declares an empty class whose constructor does nothing.
 */
namespace MoviePoster {
    class InfoGetter {
        public InfoGetter() {
        }

    }
}
