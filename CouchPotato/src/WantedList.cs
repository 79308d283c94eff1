/*
 * Internal class with only an empty constructor; it holds no state.
 */
using CouchPotato;

namespace CouchPotato
{
    class WantedList
    {
        public WantedList()
        {

        }

        
    }
}
