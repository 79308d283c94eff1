/*
 * Holds small model types and a helper. An IR command pairs a code with a callable, run through
 * Execute. A display group owns a list of poster views. A stack extension keeps only its top
 * items. A status message stamps text with a fresh id and the local time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MoviePoster
{
    /// <summary>
    /// An IR command mapped to a function to run.
    /// </summary>
    public class irCommand
    {
        public string name { get; set; }
        public string irCode { get; set; }
        /// <summary>
        /// Not set by the constructor, so Execute throws until this is assigned.
        /// </summary>
        public Irfunction function { get; set; }
        public int sort { get; set; }

        public irCommand()
        {
            name = "irCommand";
            irCode = null;
            sort = 0;
        }

        public override string ToString()
        {
            return name;
        }

        public void Execute()
        {
            function.Invoke();
        }
    }
    public class displayGroup
    {
        public string name { get; set; }
        public object tag { get; set; }
        public List<IMoviePosterView> views { get; set; }
        public bool isActive { get; set; }
        public displayGroup()
        {
            name = "DisplayGroup";
            tag = null;
            views = new List<IMoviePosterView>();
            isActive = true;
        }
        public displayGroup(string name, List<IMoviePosterView> views)
        {
            this.name = name;
            tag = null;
            // A null list is replaced with an empty one, so addView never hits a null list.
            this.views = views ?? new List<IMoviePosterView>();
            isActive = true;
        }
        public void addView(IMoviePosterView view)
        {
            views.Add(view);
        }
        public void removeView(IMoviePosterView view)
        {
            // Any failure during removal is swallowed, leaving the list as it was.
            try
            {
                if (views.Contains(view))
                {
                    views.Remove(view);
                }
            }
            catch
            {
            }

        }
    }
    public static class Extensions
    {
        public static void Trim<T>(this Stack<T> stack, int trimCount)
        {
            // A zero or negative trimCount passes this check and empties the stack, since Take
            // then yields nothing.
            if (stack.Count <= trimCount)
                return; //nothing to do

            // ToArray lists top first, so pushes of 1,2,3,4 give [4,3,2,1]. Trim 2 keeps [4,3],
            // and reversing pushes 3 then 4, keeping 4 on top.
            T[] kept = stack.ToArray().Take(trimCount).Reverse().ToArray();
            stack.Clear();
            foreach (T item in kept)
                stack.Push(item);
        }
    }
    public class statusMessage
    {
        public string id;
        public DateTime timestamp;
        public string message;
        public statusMessage(string messageJSON)
        {
            // Local clock time, not UTC.
            timestamp = DateTime.Now;
            id = Guid.NewGuid().ToString();
            message = messageJSON;
        }
    }
}
