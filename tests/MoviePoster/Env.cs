/*
 * Gives every MoviePoster test an isolated folder tree and the reflection helpers that reach
 * program members by name. The constructor's order matters: the static locations are pointed at
 * the tree first, then the program writes its first-run files there. Dispose drops settings
 * changes and deletes the tree, ignoring any failure to delete.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Log;
using MoviePoster;
using PosterUtilities;
using Xunit;

namespace Tests.MoviePoster
{
    // The program keeps its folders in static fields (locations), so these tests run one at a time.
    [CollectionDefinition("MoviePoster", DisableParallelization = true)]
    public class MoviePosterCollection { }

    /// <summary>
    /// Each test gets its own temp tree: locations point there (through the program's own setters, as
    /// PosterController's constructor does for the user folders), and the first-run files are written
    /// by PosterController.createMyDocsSystem/createMyDocsCache. Settings changed by a test are reloaded.
    /// </summary>
    [Collection("MoviePoster")]
    public abstract class EnvTest : IDisposable
    {
        /// <summary>
        /// Public and non-public, instance and static, so one flag set serves every lookup below.
        /// </summary>
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly Assembly Mp = typeof(nfo_tools).Assembly;
        /// <summary>
        /// A new GUID per instance keeps the trees of different tests apart, even when one is left
        /// behind.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "MoviePosterTests", Guid.NewGuid().ToString("N"));
        protected readonly string Sys, Movies;

        protected EnvTest()
        {
            // Set before any program code below runs.
            PosterController.LogWriter = new LogWriter(false, false);
            Sys = Path.Combine(Root, "System");
            string cache = Path.Combine(Root, "Cache");
            Call("locations", "setSystem", Sys);
            Call("locations", "setCache", cache);
            Call("locations", "setWebTempLocation", Path.Combine(Sys, "Webserver"));
            locations.webTempRoot = Path.Combine(Sys, "Webserver");
            locations.cacheRootLocation = cache;
            locations.ytdlLocation = Path.Combine(Sys, "ytdl");
            locations.pluginSettingRootLocation = Path.Combine(Sys, "Plugin Settings");
            locations.themeLocation = locations.mediaStoreLocation = Path.Combine(Root, "Docs");
            // Read only after setCache has run.
            Movies = locations.movieCacheLocation;
            // An uninitialized controller is enough here, since both first-run methods get their
            // target folder as an argument.
            object pc = FormatterServices.GetUninitializedObject(typeof(PosterController));
            Call(pc, "createMyDocsSystem", Sys);
            Call(pc, "createMyDocsCache", cache);
        }

        public void Dispose()
        {
            Settings.Reload();
            // Failures, such as a file still open, are swallowed so cleanup cannot fail a test.
            try { Directory.Delete(Root, true); } catch { }
        }

        /// <summary>
        /// The program's default settings object, found by type name; Reload in Dispose drops
        /// changes a test made without saving.
        /// </summary>
        protected static ApplicationSettingsBase Settings =>
            (ApplicationSettingsBase)T("Properties.Settings").GetProperty("Default", All).GetValue(null);
        protected static Type T(string name) => Mp.GetType("MoviePoster." + name, true);
        /// <summary>
        /// Instance binding, public and non-public, so non-public constructors are found too.
        /// </summary>
        protected static object New(string type, params object[] a) => Activator.CreateInstance(T(type), All & ~BindingFlags.Static, null, a, null);
        /// <summary>
        /// The target is null, so the named method must be static.
        /// </summary>
        protected static object Call(string type, string method, params object[] a) =>
            T(type).InvokeMember(method, BindingFlags.InvokeMethod | All, null, null, a);
        protected static object Call(object o, string method, params object[] a) =>
            o.GetType().InvokeMember(method, BindingFlags.InvokeMethod | All, null, o, a);
        /// <summary>
        /// Reads a field of o's own runtime type, public or not.
        /// </summary>
        protected static object Get(object o, string field) => o.GetType().GetField(field, All).GetValue(o);
        protected static void Set(object o, string field, object value) => o.GetType().GetField(field, All).SetValue(o, value);
    }
}
