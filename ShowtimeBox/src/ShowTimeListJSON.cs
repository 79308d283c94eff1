/*
 * Carries a list of ShowTimeJSON entries in one public field; the constructor stores the given
 * list, not a copy.
 */
using System.Collections.Generic;

namespace ShowtimeBox
{
    public class ShowTimeListJSON
    {
        public List<ShowTimeJSON> showtimes = new List<ShowTimeJSON>(); 
        public ShowTimeListJSON(List<ShowTimeJSON> list)
        {
            showtimes = list;
        }
    }
}
