/*
 * Keeps two static TransitionEffect lists, list and active, shared across the program without any
 * instance.
 */
using System.Collections.Generic;
using TransitionEffects;

namespace MoviePoster {
    class Transitions {
        public Transitions() {
        }
        public static List<TransitionEffect> list = new List<TransitionEffect>();
        public static List<TransitionEffect> active = new List<TransitionEffect>();
    }
}
