/*
 * Builds TriviaList from image files written into a Trivia folder, then draws every set to check
 * how file names group into question, clues and answer. A Kids subfolder also carries
 * relatedmovies.txt. A second list limited to the chosen subfolders shows both the subfolder
 * filter and that getRandom removes the set it returns.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.MoviePoster
{
    // Trivia slides (start() with ShowTriviaSlides: new TriviaList(); showTrivia draws with getRandom):
    // sets of <name>_q, _c/_c<N> clues and _a images, or _a/_b pairs, loose images as single slides.
    public class TriviaTests : EnvTest
    {
        string folder => Path.Combine(Root, "Trivia");

        /// <summary>
        /// Creates any subfolder in the name first, so "Kids/toon_q.jpg" lands in Trivia/Kids.
        /// </summary>
        void images(params string[] names)
        {
            foreach (string n in names)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, n)));
                File.WriteAllBytes(Path.Combine(folder, n), new byte[] { 0xFF, 0xD8 });
            }
        }

        // question file name -> "clue,clue|answer" of every set, drawn until none is left
        Dictionary<string, string> drawAll(object list)
        {
            var sets = new Dictionary<string, string>();
            // getRandom takes the set out of the list, so Count falls to zero and the loop ends.
            while ((int)Get(list, "Count") > 0)
            {
                object t = Call(list, "getRandom");
                // A missing answer gives null from Path.GetFileName, which joins as empty, so a
                // loose image maps to "|".
                sets[Path.GetFileName((string)Get(t, "questionPath"))] = string.Join(",", ((List<string>)Get(t, "cluePath")).Select(Path.GetFileName))
                    + "|" + Path.GetFileName((string)Get(t, "answerPath"));
            }
            return sets;
        }

        [Fact]
        public void SetsAreBuiltFromTheImagesOfTheTriviaFolder()
        {
            images("film_q.jpg", "film_c.jpg", "film_c0.jpg", "film_c1.jpg", "film_a.jpg", "quiz_a.png", "quiz_b.png", "loose.jpeg", "Kids/toon_q.jpg", "Kids/toon_a.jpg");
            File.WriteAllText(Path.Combine(folder, "Kids", "relatedmovies.txt"), "tt0114709\ntt0120363\n");
            Settings["TriviaSourceFolder"] = folder;

            object list = New("TriviaList");
            // The ten images make four sets: film, quiz, loose and Kids/toon.
            Assert.Equal(4, (int)Get(list, "Count"));
            var sets = drawAll(list);
            Assert.Equal("film_c.jpg,film_c0.jpg,film_c1.jpg|film_a.jpg", sets["film_q.jpg"]);
            Assert.Equal("|quiz_b.png", sets["quiz_a.png"]);
            Assert.Equal("|toon_a.jpg", sets["toon_q.jpg"]);
            Assert.Equal("|", sets["loose.jpeg"]);

            // With subfolders chosen, only those folders are read.
            Settings["useTriviaSubfolders"] = true;
            Settings["triviaSubFolders"] = new StringCollection { "Kids" };
            list = New("TriviaList");
            object toon = Call(list, "getRandom");
            // Kids holds only the toon set, so one draw empties the list.
            Assert.Equal(0, (int)Get(list, "Count"));
            Assert.Equal(new[] { "tt0114709", "tt0120363" }, (List<string>)Call(toon, "getRelatedMovies"));
        }
    }
}
