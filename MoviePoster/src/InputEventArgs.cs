/*
 * Event data carrying a single string in input.
 */
using System;

namespace MoviePoster
{
    public class InputEventArgs : EventArgs
    {

        public string input { get; set; }
    }
}
