/*
 * Runs the remote control web server and re-raises the requests its processModule reports as
 * events on this class. The constructor subscribes to the module's events, maps URL prefixes such
 * as /theme, /movies and /plugins to local folders through a FileModule, and adds the modules plus
 * a listener on the given port to one shared Server, logging instead of throwing on failure.
 * startWebserver starts that server synchronously. startWebserver_old instead launches a watcher
 * that starts it on a background thread whenever it is not running. stopWebserver stops the server
 * and aborts the threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using HttpServer;
using HttpServer.Authentication;
using HttpServer.Modules;
using HttpServer.Helpers;
using EventGhost;
using MPlayer.DotNet;
using Awesomium.Windows.Controls;
using Awesomium.Core;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using MoviePoster.Properties;
using System.Windows.Forms;
using System.Windows;

using Shell32;
using HttpListener = HttpServer.HttpListener;

namespace MoviePoster {
   class HttpParser {
      public event EventHandler input;
      /// <summary>
      /// Each On... method raises its event only when at least one handler is attached, so raising
      /// with no subscribers does nothing. The private processmodule_ handlers below call these,
      /// passing the module's EventArgs through unchanged but with this HttpParser as the sender.
      /// </summary>
      protected virtual void OnInput(EventArgs e){
        if (input != null)
          input(this, e);
      }
      public event EventHandler showWebPage;
      protected virtual void OnShowWebPage(EventArgs e) {
         if (showWebPage != null)
            showWebPage(this, e);
      }
      public event EventHandler showPoster;
      protected virtual void OnShowPoster(EventArgs e) {
         if (showPoster != null)
            showPoster(this, e);
      }
      public event EventHandler showGame;
      protected virtual void OnShowGame(EventArgs e) {
         if (showGame != null)
            showGame(this, e);
      }
      public event EventHandler showUserPoster;
      protected virtual void OnShowUserPoster(EventArgs e) {
         if (showUserPoster != null)
            showUserPoster(this, e);
      }
      public event EventHandler selectCustomList;
      protected virtual void OnSelectCustomList(EventArgs e) {
        if (selectCustomList != null)
          selectCustomList(this, e);
      }
      public event EventHandler addCustomList;
      protected virtual void OnAddCustomList(EventArgs e) {
        if (addCustomList != null)
          addCustomList(this, e);
      }
      public event EventHandler removeCustomList;
      protected virtual void OnRemoveCustomList(EventArgs e) {
        if (removeCustomList != null)
          removeCustomList(this, e);
      }
      public event EventHandler cachePoster;
      protected virtual void OnCachePoster(EventArgs e) {
        if (cachePoster != null)
          cachePoster(this, e);
      }
      public event EventHandler copyPoster;
      protected virtual void OnCopyPoster(EventArgs e) {
        if (copyPoster != null)
          copyPoster(this, e);
      }
      public event EventHandler disablePoster;
      protected virtual void OnDisablePoster(EventArgs e) {
        if (disablePoster != null)
          disablePoster(this, e);
      }
      public event EventHandler deletePoster;
      protected virtual void OnDeletePoster(EventArgs e) {
        if (deletePoster != null)
          deletePoster(this, e);
      }
      public event EventHandler increaseVolume;
      protected virtual void OnIncreaseVolume(EventArgs e) {
               if (increaseVolume != null)
                  increaseVolume(this, e);
            }
            public event EventHandler decreaseVolume;
            protected virtual void OnDecreaseVolume(EventArgs e) {
               if (decreaseVolume != null)
                  decreaseVolume(this, e);
            }
            public event EventHandler setMute;
            protected virtual void OnSetMute(EventArgs e) {
               if (setMute != null)
                  setMute(this, e);
            }
      /// <summary>
      /// One Server instance is built with the object and shared by the constructor, run, watchWeb
      /// and stopWebserver. A restart from watchWeb calls Start again on this same object rather
      /// than creating a new one.
      /// </summary>
      private Server server = new Server();
      /// <summary>
      /// c is handed to the processModule that answers dynamic requests, and port is used only for
      /// the listener. Any exception during setup is logged and swallowed, so the object is still
      /// created, but the server may then lack the modules or listener that come after the failing
      /// step.
      /// </summary>
      public HttpParser(PosterController c, int port) {
         // Bind all static files (css, html, js) to the root webserver
         // and files that's located in the Temp folder.
         try {
            FileModule fileModule1 = new FileModule();
              processModule pm = new processModule(c);
              // Each subscription routes a processModule event to a private handler that re-raises
              // it from this class, so outside code subscribes to HttpParser instead of to the
              // module.
              pm.deletePoster += processmodule_deletePoster;
              pm.input += processmodule_input;
              pm.showPoster += processmodule_showPoster;
              pm.showWebpage += processmodule_showWebpage;
              pm.showUserPoster += processmodule_showUserPoster;
              pm.cachePoster += processmodule_cachePoster;
              pm.showGame += processmodule_showGame;
              pm.copyPoster += processmodule_copyPoster;
              pm.selectCustomList += processmodule_selectCustomList;
              // '/' is mapped here to the temp web root and mapped again near the end to the
              // Webserver folder under the current directory. /temp reaches the same temp root
              // under its own prefix.
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/", locations.webTempRoot));
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/temp", locations.webTempRoot));

              //figure out theme path and folder
              
              string themepath = System.IO.Path.Combine(locations.themeLocation, Settings.Default.Theme);
              // If the configured theme folder does not exist, for example because
              // Settings.Default.Theme names a folder absent from themeLocation, the Default theme
              // under defaultThemesPath is served at /theme instead. That fallback folder is not
              // itself checked.
              if (!Directory.Exists(themepath)) {
                  themepath = System.IO.Path.Combine( locations.defaultThemesPath , "Default");
              }
              //change webpages that point to the theme folder.
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/theme", themepath ));


            fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/mediastore", locations.mediaStoreLocation));
            fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/movies", System.IO.Path.Combine(locations.cacheRootLocation, "Movies")));
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/trivia", locations.triviaCacheLocation));
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/custom", locations.customCacheLocation));
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/special", locations.specialCacheLocation));
              
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/game", locations.gameCacheLocation));
              // Plugins and Webserver are resolved against the process's current directory at
              // construction, so starting the program from another working directory changes which
              // folders are served.
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/plugins", Environment.CurrentDirectory + "\\Plugins\\"));
              fileModule1.Resources.Add(new HttpServer.Resources.FileResources("/", Environment.CurrentDirectory + "\\Webserver\\"));
              server.MaxContentSize = 10000000000000000;

            server.Add(pm);
            server.Add(fileModule1);
            server.Add(new HttpServer.BodyDecoders.MultiPartDecoder());
            // The listener accepts connections on every local IPv4 interface at the given port. It
            // is added last, after the modules.
            server.Add(HttpListener.Create(IPAddress.Any, port));
         }
         catch (Exception e) {
            PosterController.LogWriter.WriteLine("Unable to start remote control webserver - " + e.Message);
         }
         // The thread is created here but not started. Only watchWeb starts such threads, and it
         // replaces this field each time it does.
         webthread = new Thread(voidrun);
          webthread.IsBackground = true; 
      }
      private void processmodule_showWebpage(object sender, EventArgs e) {
         OnShowWebPage(e);
      }
      private void processmodule_copyPoster(object sender, EventArgs e) {

            OnCopyPoster(e);
        }
      private void processmodule_showGame(object sender, EventArgs e){

            OnShowGame(e);
        
      }
      private void processmodule_showUserPoster(object sender, EventArgs e) {
        
          OnShowUserPoster(e);
        
      }
      private void processmodule_cachePoster(object sender, EventArgs e) {
          OnCachePoster(e);
      }
      private void processmodule_selectCustomList(object sender, EventArgs e) {
        OnSelectCustomList(e);
      }
      private void processmodule_addCustomList(object sender, EventArgs e) {
        OnAddCustomList(e);
      }
      private void processmodule_removeCustomList(object sender, EventArgs e) {
        OnRemoveCustomList(e);
      }

     private void processmodule_showPoster(object sender, EventArgs e) {
         OnShowPoster(e);
      }

     private void processmodule_input(object sender, EventArgs e) {
           OnInput(e);
     }
     private void processmodule_deletePoster(object sender, EventArgs e) {
        OnDeletePoster(e);
     }
      Thread webthread;
      /// <summary>
      /// Wraps run so that it fits the void ThreadStart delegate; the result is discarded.
      /// </summary>
      private void voidrun() {
         run();
      }
      /// <summary>
      /// Starts the server on the calling thread and returns whether it started. The log message
      /// takes its port from Settings.Default.remotePort, not from the port given to the
      /// constructor. On an exception it tries Stop(false), ignores any error from that call, and
      /// returns false.
      /// </summary>
      private bool run() {
         bool started = false;
         try {
            started = server.Start(5);
            PosterController.LogWriter.WriteLine("Remote control webserver is running on port " + Properties.Settings.Default.remotePort + ".");
         }
         catch (Exception e) {
            started = false;
            PosterController.LogWriter.WriteLine("Unable to start remote control webserver - " + e.Message);
            try {
               server.Stop(false);
            }
            catch { }
         }
         return started;
      }
      Thread webserverWatcher;
      /// <summary>
      /// Polls every ten seconds for the life of the process. Each time server._isStarted is false,
      /// it starts a fresh background thread running voidrun, so a failed start is tried again on
      /// the next pass.
      /// </summary>
      private void watchWeb() {
         while (true) {
            if (!server._isStarted) {
               webthread = new Thread(voidrun);
                webthread.IsBackground = true; 
                webthread.Start();
            }
            Thread.Sleep(10000);
         }
      }
      public bool startWebserver() {
         return run();
      }
      /// <summary>
      /// The watcher thread is not marked as background, so while it runs it keeps the process
      /// alive. startWebserver instead starts the server synchronously, with no retries.
      /// </summary>
      public void startWebserver_old() {
         webserverWatcher = new Thread(watchWeb);
         webserverWatcher.Start();
      }
      /// <summary>
      /// Stops the server, then aborts the start thread and the watcher thread. The two aborts
      /// share one try, so an exception from the first skips the second. All errors are ignored.
      /// </summary>
      public void stopWebserver() {
         try {
            server.Stop(true);
         }
         catch { }
         try {
            webthread.Abort();
            webserverWatcher.Abort();
         }
         catch { }
      }
   }
}
