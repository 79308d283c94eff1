/*
 * Collects .jpg, .png and .jpeg files from a trivia folder, groups them into Trivia items, then
 * hands those items out in random order, each at most once. Both constructors scan the folder the
 * same way, sort the paths and walk them, pairing files by name suffix: a _q question with an _a
 * answer and optional _c, _c0, _c1 clues, or an _a file with a _b file. Matched files are removed
 * from the working list as they are used. Any file left unmatched becomes an item with only a
 * question path. getRandom then draws from the finished list and shrinks it, keeping Count in
 * step.
 */
using MoviePosterCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MoviePoster
{
    class TriviaList
    { 
        /// <summary>
        /// Fallback root, scanned whenever the TriviaSourceFolder setting names a folder that does
        /// not exist.
        /// </summary>
        static string triviaLocation = locations.triviaCacheLocation;
        /// <summary>
        /// Items built by a constructor; getRandom removes each one it returns.
        /// </summary>
        List<Trivia> theList;
        Random rand;
        /// <summary>
        /// Mirrors theList.Count; set at the end of each constructor and after every draw.
        /// </summary>
        public int Count;
        /// <summary>
        /// Pairs files whose base name ends _Q or _A in either case, normalises sibling names
        /// through listedSpelling, and logs every finished item.
        /// </summary>
        public TriviaList()
        {
            theList = new List<Trivia>();
            string triviaPath;
            // A configured folder is used only if it exists; otherwise the cached location is
            // scanned.
            if (Directory.Exists(Properties.Settings.Default.TriviaSourceFolder))
            {
                triviaPath = Properties.Settings.Default.TriviaSourceFolder;
            }
            else
            {
                triviaPath = triviaLocation;
            }

            rand = new Random();
            
            List<string> strings = new List<string>();
            // Without subfolder filtering, every image under the root is taken. With it, only
            // top-level subfolders whose name the triviaSubFolders setting Contains are searched,
            // each recursively, and files lying directly in the root are left out.
            if (!Properties.Settings.Default.useTriviaSubfolders)
            {
                 strings = Directory.GetFiles(triviaPath, "*.jpg", SearchOption.AllDirectories).ToList();
                strings.AddRange(Directory.GetFiles(triviaPath, "*.png", SearchOption.AllDirectories).ToList());
                strings.AddRange(Directory.GetFiles(triviaPath, "*.jpeg", SearchOption.AllDirectories).ToList());
            }
            else
            {
                List<string> theDirs = Directory.GetDirectories(triviaPath, "*",SearchOption.TopDirectoryOnly).ToList();                
                strings = new List<string>();
                foreach (string aDir in theDirs)
                {
                    string dirName = new DirectoryInfo(aDir).Name;
                    if (Properties.Settings.Default.triviaSubFolders.Contains(dirName))
                    {
                        strings.AddRange(Directory.GetFiles(aDir, "*.jpg", SearchOption.AllDirectories).ToList());
                        strings.AddRange(Directory.GetFiles(aDir, "*.png", SearchOption.AllDirectories).ToList());
                        strings.AddRange(Directory.GetFiles(aDir, "*.jpeg", SearchOption.AllDirectories).ToList());
                    }
                }

            }
            
            // Gives a fixed processing order that does not depend on the order GetFiles returns.
            strings.Sort();
            // Errors in the scan above are not caught here and leave the constructor; only the
            // pairing below is guarded, and a failure there keeps the items already added.
            try
            {
                // strings shrinks while this loop runs, and each successful Remove steps i back by
                // one so that an entry moving down into slot i is still visited. Several removals
                // in one pass can step i back past entries already seen, which are then looked at
                // again. The i >= 0 checks keep i at -1 at lowest, which i++ turns back into 0.
                for (int i = 0; i < strings.Count; i++)
                {
                    string question = "";
                    string answer = "";
                    List<string> clues = new List<string>();
                    {
                        {
                            string theString = strings[i];
                            string withoutExtens = System.IO.Path.GetFileNameWithoutExtension(theString);
                            FileInfo fi = new FileInfo(theString);
                            string ext = fi.Extension;
                            // Replaces the bare file name just computed with the full path minus
                            // its extension, so the sibling paths built below keep the directory;
                            // e.g. C:\trivia\film_Q.png gives C:\trivia\film_Q and ext .png.
                            withoutExtens = theString.Substring(0, (theString.Length - (ext.Length)));
                            // Only these names start an item; cutting the last two characters
                            // gives the base name that all siblings share.
                            if (withoutExtens.ToUpper().EndsWith("_Q") || withoutExtens.ToUpper().EndsWith("_A"))
                            {
                                // Siblings get lowercase suffixes and the same extension; e.g.
                                // trivia\film_Q.png yields trivia\film_a.png, film_q.png,
                                // film_c.png and film_b.png. The _a, _q and _c names then take
                                // the spelling of a listed file that matches them ignoring case.
                                string answerPath = withoutExtens.Substring(0, withoutExtens.Length - 2) + "_a" + ext;
                                string qPath = withoutExtens.Substring(0, withoutExtens.Length - 2) + "_q" + ext;
                                answerPath = listedSpelling(strings, answerPath);
                                qPath = listedSpelling(strings, qPath);
                                string clue0Path = withoutExtens.Substring(0, withoutExtens.Length - 2) + "_c" + ext;
                                clue0Path = listedSpelling(strings, clue0Path);
                                // Unlike the other sibling paths, the _b path is not passed
                                // through listedSpelling, so it keeps the lowercase suffix as
                                // built.
                                string answer2Path= withoutExtens.Substring(0, withoutExtens.Length - 2) + "_b" + ext;
                                

                                // A question file makes a full item with the _a answer and any
                                // clues; failing that, a _b file makes a two-part item.
                                if (File.Exists(qPath))
                                {
                                    question = qPath;
                                    answer = answerPath;
                                    clues = new List<string>();
                                    // An unnumbered _c clue, if present, comes first, ahead of any
                                    // numbered ones.
                                    if (File.Exists(clue0Path))
                                    {
                                        clues.Add(clue0Path);
                                        try
                                        {
                                            if (strings.Remove(clue0Path))
                                            {
                                                if (i >= 0)
                                                    i--;
                                                
                                            }
                                                
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    // Numbered clues are probed from _c0 up to one less than the
                                    // list's size at this moment; e.g. with 40 listed files, _c0
                                    // to _c39 are checked, and a higher number is never found.
                                    int stringsCount = strings.Count;
                                    for (int k = 0; k < stringsCount; k++)
                                    {
                                        string cluePath = withoutExtens.Substring(0, withoutExtens.Length - 2) + "_c" + k + ext;
                                        cluePath = listedSpelling(strings, cluePath);
                                        if (File.Exists(cluePath))
                                        {
                                            if (!clues.Contains(cluePath))
                                                clues.Add(cluePath);
                                            try
                                            {
                                                // After a removal k is stepped back as well, so the
                                                // same number is tried again; on that retry Remove
                                                // finds the file no longer listed and returns false,
                                                // and k moves on.
                                                if (strings.Remove(cluePath))
                                                {
                                                    
                                                    if (i >= 0)
                                                        i--;
                                                    if (k >= 0)
                                                        k--;

                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                    
                                   
                                    Trivia t = new Trivia(question, answer, clues);//makes a trivia item
                                    theList.Add(t);//adds it to our list
                                
                                }
                                else if (File.Exists(answer2Path))//only has  a single answer type
                                {
                                    // The _a path serves as the question and the _b file as the
                                    // answer, with no clues.
                                    question = answerPath;
                                    clues= new List<string>();
                                    answer = answer2Path;
                                    Trivia t = new Trivia(question, answer, clues);//makes a trivia item
                                    theList.Add(t);//adds it to our list
                                }
                                try
                                {
                                    // answer stays empty when neither branch built an item, so
                                    // this test skips the removal then; the Remove of an empty
                                    // question below matches no listed path either.
                                    if (answer.Length>2)
                                    {
                                        if (strings.Remove(answer))
                                        {
                                            
                                            if (i >= 0)
                                                i--;

                                        }
                                    }
                                }
                                catch
                                {

                                }
                                try
                                {
                                    if (strings.Remove(question))
                                        if (i >= 0)
                                            i--;
                                }
                                catch
                                {
                                
                                }
                            }
                           
                        }
                    }
                }

                // Every file not consumed by a pairing, including _Q or _A files that found no
                // partner and any standalone image, becomes an item with only a question path.
                foreach (string aTrivia in strings)
                { 
                    Trivia t = new Trivia(aTrivia, "", new List<string>());
                    theList.Add(t);
                }
            }
            catch(Exception exc)
            {
                PosterController.LogWriter.WriteLine("There was an error getting Trivia: " + exc.Message);
            }
            // Writes one log line per item, numbered from 1, listing the question, then the clues
            // in order, then the answer, comma-separated; e.g. "Trivia Collection 1 : film_q.png,
            // film_c.png, film_a.png".
            int i2 = 0;
            foreach(Trivia trivia in theList)
            {
                string sql = trivia.questionPath;
                foreach(string cluePath in trivia.cluePath)
                {
                    sql += ", " + cluePath;
                }
                sql += ", " + trivia.answerPath;
              i2++;
                PosterController.LogWriter.WriteLine("Trivia Collection " + i2 + " : " + sql);
            }

          Count =  theList.Count;
           
        }

        /// <summary>
        /// Here only names ending _A in either case start an item, and siblings come from replacing
        /// every _A with _Q, _C or _B and every _a with _q, _c or _b; e.g. C:\trivia\film_A.jpg
        /// gives film_Q.jpg, film_C.jpg and film_B.jpg in the same folder. Replace acts on the
        /// whole path, so an _A or _a in a folder name is changed too. The bool argument is not
        /// read, and no case normalisation or logging is done.
        /// </summary>
        public TriviaList(bool old)
        {
            theList = new List<Trivia>();
            string triviaPath;
            if (Directory.Exists(Properties.Settings.Default.TriviaSourceFolder))
            {
                triviaPath = Properties.Settings.Default.TriviaSourceFolder;
            }
            else
            {
                triviaPath = triviaLocation;
            }

            rand = new Random();

            List<string> strings = new List<string>();
            if (!Properties.Settings.Default.useTriviaSubfolders)
            {
                strings = Directory.GetFiles(triviaPath, "*.jpg", SearchOption.AllDirectories).ToList();
                strings.AddRange(Directory.GetFiles(triviaPath, "*.png", SearchOption.AllDirectories).ToList());
                strings.AddRange(Directory.GetFiles(triviaPath, "*.jpeg", SearchOption.AllDirectories).ToList());
            }
            else
            {
                List<string> theDirs = Directory.GetDirectories(triviaPath, "*", SearchOption.TopDirectoryOnly).ToList();
                strings = new List<string>();
                foreach (string aDir in theDirs)
                {
                    string dirName = new DirectoryInfo(aDir).Name;
                    if (Properties.Settings.Default.triviaSubFolders.Contains(dirName))
                    {
                        strings.AddRange(Directory.GetFiles(aDir, "*.jpg", SearchOption.AllDirectories).ToList());
                        strings.AddRange(Directory.GetFiles(aDir, "*.png", SearchOption.AllDirectories).ToList());
                        strings.AddRange(Directory.GetFiles(aDir, "*.jpeg", SearchOption.AllDirectories).ToList());
                    }
                }

            }

            strings.Sort();
            try
            {
                // Same shrinking-list stepping as in the parameterless constructor: each
                // successful removal moves i back one, never below -1.
                for (int i = 0; i < strings.Count; i++)
                {
                    string question = "";
                    string answer = "";
                    List<string> clues = new List<string>();
                    {
                        {
                            string theString = strings[i];
                            string withoutExtens = System.IO.Path.GetFileNameWithoutExtension(theString);
                            if (withoutExtens.ToUpper().EndsWith("_A") )
                            {
                                string questionPath = theString.Replace("_A", "_Q");
                                questionPath = questionPath.Replace("_a", "_q");
                                string clue0Path = theString.Replace("_A", "_C");
                                clue0Path = clue0Path.Replace("_a", "_c");
                                string answer2PAth = theString.Replace("_A", "_B");
                                answer2PAth = answer2PAth.Replace("_a", "_b");

                                if (File.Exists(questionPath))
                                {
                                    question = questionPath;
                                    // Here the _A file itself is the answer, so no listedSpelling
                                    // lookup is needed for it.
                                    answer = theString;
                                    clues= new List<string>();
                                    if (File.Exists(clue0Path))
                                    {
                                        clues.Add(clue0Path);
                                        try
                                        {
                                            if (strings.Remove(clue0Path))
                                                if (i >= 0)
                                                    i--;
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    int stringsCount = strings.Count;
                                    // Probes _C0 or _c0 upward to the list's current size,
                                    // retrying a number once after its file is removed, as in the
                                    // parameterless constructor.
                                    for (int k = 0; k < stringsCount; k++)
                                    {
                                        string cluePath = theString.Replace("_A", "_C" + k);
                                        cluePath = cluePath.Replace("_a", "_c" + k);
                                        if (File.Exists(cluePath))
                                        {
                                            if(!clues.Contains(cluePath))
                                            clues.Add(cluePath);
                                            try
                                            {
                                                if (strings.Remove(cluePath))
                                                {
                                                    if (i >= 0)
                                                        i--;
                                                    if (k >= 0)
                                                        k--;
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }

                                    Trivia t = new Trivia(question, answer, clues);
                                    theList.Add(t);
                                }
                                else if (File.Exists(answer2PAth))
                                {
                                    // With only a _B partner, the _A file becomes the question.
                                    question = theString;
                                    clues = new List<string>();
                                    answer = answer2PAth;
                                    Trivia t = new Trivia(question, answer, clues);
                                    theList.Add(t);
                                }
                                try
                                {
                                    if (answer.Length > 2)
                                    {
                                        if (strings.Remove(answer))
                                            if (i >= 0)
                                                i--;
                                    }
                                }
                                catch
                                {

                                }
                                try
                                {
                                    if (strings.Remove(question))
                                        if (i >= 0)
                                            i--;
                                }
                                catch
                                {

                                }
                            }                           
                        }
                    }

                }
                // Leftover files become question-only items; unlike the parameterless constructor,
                // nothing is logged afterwards.
                foreach (string aTrivia in strings)
                {
                    Trivia t = new Trivia(aTrivia, "", new List<string>());
                    theList.Add(t);
                }
            }
            catch (Exception exc)
            {
                PosterController.LogWriter.WriteLine("There was an error getting Trivia: " + exc.Message);
            }
            Count = theList.Count;
        }

        /// <summary>
        /// The listed file that matches path ignoring case, or path itself when none does.
        /// </summary>
        private static string listedSpelling(List<string> files, string path)
        {
            // One linear pass over the list per call; with OrdinalIgnoreCase, film_A.png and
            // film_a.png count as the same name.
            return files.FirstOrDefault(s => string.Equals(s, path, StringComparison.OrdinalIgnoreCase)) ?? path;
        }

        /// <summary>
        /// Draws uniformly from the remaining items and removes the one returned, so no item comes
        /// back twice. With an empty list Next(0, 0) returns 0 and the indexer throws
        /// ArgumentOutOfRangeException, so callers need Count above zero.
        /// </summary>
        public Trivia getRandom()
        {
            int removeNum = rand.Next(0, theList.Count);
            Trivia r = theList[removeNum];
            theList.RemoveAt(removeNum);
            Count = theList.Count;
            return r;
        }
    }
}
