/*
 * Turns one trivia set's question, clue and answer file paths into display objects.
 * getTriviaObject builds a single object whose poster-sized and fanart-sized image lists and
 * trivia/ path lists run in step. getQuestion, getAnswer and getClueList each build separate
 * objects for one part of the set. getRelatedMovies and getRelatedMoviesXML read a related-movies
 * list kept beside the question file. The three Image fields are shared scratch space that each of
 * these methods overwrites when it loads a file.
 */
using MoviePosterCommon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace MoviePoster
{
    /// <summary>
    /// A question image with optional clues and answer, held as paths. Bitmaps are loaded only when
    /// a display object is built.
    /// </summary>
    class Trivia
    {
        /// <summary>
        /// Holds the bitmap most recently loaded by whichever method ran last, so its content
        /// depends on call order and is only meaningful inside the method that set it.
        /// </summary>
        Image question;
        Image answer;
        Image clue;
        public string questionPath;
        public string answerPath;
        /// <summary>
        /// Its order is the order the clues are shown in both getTriviaObject and getClueList, and
        /// both methods enumerate it, so it must not be null.
        /// </summary>
        public List<string> cluePath;

        public Trivia(string q, string a, List<string> c)
        {
            // Only question gets a 1x1 placeholder; answer and clue stay null until a method loads
            // a file into them.
            question = new Bitmap(1, 1);
            questionPath = q;
            answerPath = a;
            cluePath = c;
        }
         /// <summary>
         /// Related movies come from relatedmovies.txt in the question image's folder; without that
         /// file the list is empty.
         /// </summary>
         public List<string> getRelatedMovies()
        {
            // Returned empty, not null, when questionPath is empty, the question file is missing
            // or no list file sits beside it.
            List<string> returnVal = new List<string>();
            if(!String.IsNullOrEmpty(questionPath))
            if (File.Exists(questionPath))
            {

                // The list file is looked up next to the question image; e.g.
                // <dir>\set1\film_q.jpg gives <dir>\set1\relatedmovies.txt.
                string possRelatedMovies = Path.GetDirectoryName(questionPath);
                possRelatedMovies = Path.Combine(possRelatedMovies, "relatedmovies.txt");
                if (!string.IsNullOrEmpty(possRelatedMovies))
                    if (File.Exists(possRelatedMovies))
                    {
                        // Only each entry's posterid is kept, in the order customList gives them.
                        customList theCustomList = new customList(possRelatedMovies);
                        foreach (posterListObject aList in theCustomList.getCustomList())
                        {
                            returnVal.Add(aList.posterid);
                        }
                    }

            }

            return returnVal;
        }

        /// <summary>
        /// Uses the same lookup as getRelatedMovies, but reads relatedmovies.xml and returns the
        /// full posterListObject entries instead of only their ids.
        /// </summary>
        public List<posterListObject> getRelatedMoviesXML()
        {
            List<posterListObject> returnVal = new List<posterListObject>();
            if (!String.IsNullOrEmpty(questionPath))
                if (File.Exists(questionPath))
                {
                    string possRelatedMovies = Path.GetDirectoryName(questionPath);
                    possRelatedMovies = Path.Combine(possRelatedMovies, "relatedmovies.xml");
                    if (!String.IsNullOrEmpty(possRelatedMovies))
                        if (File.Exists(possRelatedMovies))
                        {
                            // Each parsed entry is copied into a new list, so callers do not share
                            // the list held by relatedList.
                            customListXML relatedList = new customListXML(possRelatedMovies,true);                           
                            foreach (posterListObject aList in relatedList.getCustomList())
                                returnVal.Add(aList);
                        }
                }
            return returnVal;
        }

        /// <summary>
        /// Builds one display object with images in the order question, clues, answer. Poster and
        /// backdrop lists stay parallel because each image is scaled to both sizes, and missing or
        /// empty paths are skipped.
        /// </summary>
        public PosterDisplayObject getTriviaObject()
        {
            // All four lists are created before any file is touched, so callers get empty lists
            // rather than null when nothing loads or an exception is caught.
            PosterDisplayObject theTrivia= new PosterDisplayObject();
            theTrivia.posterList = new List<BitmapImage>();
            theTrivia.fanartList = new List<BitmapImage>();
            theTrivia.fanartPathList = new List<string>();
            theTrivia.posterPathList = new List<string>();
            theTrivia.header = PosterDisplayHeader.trivia;
            theTrivia.type = PosterDisplayMediaType.Trivia;
            try
            {
                if(!string.IsNullOrEmpty(questionPath))
                if (File.Exists(questionPath))
                {
                    question = new Bitmap(questionPath);
                    // Precondition: the file lies under triviaCacheLocation. The part after that
                    // folder and its separator becomes a trivia/ path with forward slashes; e.g.
                    // <cache>\set1\film_q.jpg gives trivia/set1/film_q.jpg.
                    string theSub = questionPath.Substring(locations.triviaCacheLocation.Length + 1);
                    // The same relative path goes into both path lists, which keeps each path list
                    // index-aligned with its image list.
                    theTrivia.posterPathList.Add("trivia/" +theSub.Replace("\\", "/"));
                    theTrivia.fanartPathList.Add("trivia/" + theSub.Replace("\\", "/"));
                    // Each source image is scaled twice, once to poster size and once to fanart
                    // size, so index n in posterList and fanartList comes from the same file.
                    theTrivia.posterList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.posterWidth, PosterController.posterHeight)));
                    theTrivia.fanartList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.fanartWidth, PosterController.fanartHeight)));
                  
                }
                // A null cluePath throws here, and the outer catch logs it, so the result then
                // holds only the question.
                foreach(string aCluePath in cluePath)
                {
                    if(!string.IsNullOrEmpty(aCluePath))
                    if(File.Exists(aCluePath))
                    {
                        clue = new Bitmap(aCluePath);
                        string theSub = aCluePath.Substring(locations.triviaCacheLocation.Length + 1);
                        theTrivia.posterPathList.Add("trivia/" + theSub.Replace("\\", "/"));
                        theTrivia.fanartPathList.Add("trivia/" + theSub.Replace("\\", "/"));
                        theTrivia.posterList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(clue, PosterController.posterWidth, PosterController.posterHeight)));
                        theTrivia.fanartList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(clue, PosterController.fanartWidth, PosterController.fanartHeight)));
                       
                    }
                }
                // The answer is appended last, so it sits at the final index. For loose
                // single-image sets answerPath is empty and this step is skipped.
                if(!string.IsNullOrEmpty(answerPath))
                if(File.Exists(answerPath))
                {
                    answer = new Bitmap(answerPath);
                        string theSub = answerPath.Substring(locations.triviaCacheLocation.Length + 1);
                        theTrivia.posterPathList.Add("trivia/" + theSub.Replace("\\", "/"));
                        theTrivia.fanartPathList.Add("trivia/" + theSub.Replace("\\", "/"));
                        theTrivia.posterList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(answer, PosterController.posterWidth, PosterController.posterHeight) ));
                    theTrivia.fanartList.Add(ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(answer, PosterController.fanartWidth, PosterController.fanartHeight)));
                   
                }
                // Frozen BitmapImages can be read from threads other than the one that made them.
                // A failed freeze is swallowed and the images are returned unfrozen.
                try
                {
                    foreach (BitmapImage aBitmapImage in theTrivia.fanartList)
                        aBitmapImage.Freeze();

                    foreach (BitmapImage aBitmapImage in theTrivia.posterList)
                        aBitmapImage.Freeze();
                }
                catch
                {

                }
            }
            catch (Exception exc)
            {
                // The error is logged and the partly filled object is returned, so callers can get
                // fewer images than the set has files.
                PosterController.LogWriter.WriteLine("Error getting trivia object:" + exc.Message);
            }
            // Reached on success and after a logged error alike, so a non-null object does not
            // mean every file loaded.
            return theTrivia;
        }

        /// <summary>
        /// Only poster, fanartImage and header are set. The list fields used by getTriviaObject are
        /// left unset on this object.
        /// </summary>
        public PosterDisplayObject getQuestion()
        {
            PosterDisplayObject returnVal = new PosterDisplayObject();
            // No existence check here; a missing or unreadable question file throws from the
            // Bitmap constructor.
            question = new Bitmap(questionPath);
            returnVal.header = PosterDisplayHeader.trivia;               
                returnVal.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.posterWidth, PosterController.posterHeight));
                returnVal.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.fanartWidth, PosterController.fanartHeight));    
            returnVal.fanartImage.Freeze();
            returnVal.poster.Freeze();
            return returnVal;
        }

        public PosterDisplayObject getAnswer()
        {
            // Stays null when the answer file is missing, which includes loose single-image sets
            // whose answerPath is empty.
            PosterDisplayObject returnVal = null;
            // File.Exists returns false for null or empty paths as well as missing files, so this
            // one check covers all three cases.
            if (File.Exists(answerPath))
            {
                returnVal = new PosterDisplayObject();
                if (File.Exists(answerPath))
                {
                    // The answer image is scaled to poster and fanart size in the same way as the
                    // question, then both results are frozen below.
                    answer = new Bitmap(answerPath);
                    returnVal.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(answer, PosterController.posterWidth, PosterController.posterHeight));
                    returnVal.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(answer, PosterController.fanartWidth, PosterController.fanartHeight));
                }
                else
                {
                    question = new Bitmap(questionPath);
                    returnVal.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.posterWidth, PosterController.posterHeight));
                    returnVal.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.fanartWidth, PosterController.fanartHeight));
                    }
                returnVal.fanartImage.Freeze();
                returnVal.poster.Freeze();

                returnVal.header = PosterDisplayHeader.trivia;
            }
            return returnVal;
        }

        /// <summary>
        /// Returns an empty list when no clue file exists.
        /// </summary>
        public List<PosterDisplayObject> getClueList()
        {
            List<PosterDisplayObject> returnVal = new List<PosterDisplayObject>();
            // One display object per existing clue file, in stored order; missing clues are left
            // out. Each clue is loaded into the answer field.
            foreach (string aCluePath in cluePath)
            {
                PosterDisplayObject clueDis = null;
                // File.Exists also returns false for null or empty entries, so these are skipped
                // like missing files.
                if (File.Exists(aCluePath))
                {
                    clueDis = new PosterDisplayObject();
                    if (File.Exists(aCluePath))
                    {
                        // The load goes through the shared answer field, so an answer bitmap
                        // loaded earlier by getAnswer is replaced.
                        answer = new Bitmap(aCluePath);
                        clueDis.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(answer, PosterController.posterWidth, PosterController.posterHeight));
                        clueDis.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(answer, PosterController.fanartWidth, PosterController.fanartHeight));
                    }
                    else
                    {
                        question = new Bitmap(questionPath);
                        clueDis.poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.posterWidth, PosterController.posterHeight));
                        clueDis.fanartImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(question, PosterController.fanartWidth, PosterController.fanartHeight));
                    }
                    clueDis.fanartImage.Freeze();
                    clueDis.poster.Freeze();
                    clueDis.header = PosterDisplayHeader.trivia;

                    // Objects are added only inside the existence check, so the list length equals
                    // the number of clue files found; e.g. three stored paths with one missing
                    // give two objects.
                    returnVal.Add(clueDis);
                }
            }
            return returnVal;
        }
    }
}
