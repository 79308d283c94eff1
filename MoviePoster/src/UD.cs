/*
 * Plain settings types. displayConfig holds per-display layout, position, monitor, audio, casting
 * and feature switches. displayGroupConfig names a group, visualOptions holds toggles for
 * on-screen elements, and scheduleConfig with scheduleSource describes a timed schedule and its
 * sources. displayConfig and scheduleConfig are structs, so assignment copies their value fields,
 * while the visualOptions object and the sources list stay shared between copies.
 */
using System;
using System.Collections.Generic;

namespace MoviePoster {
    public struct displayConfig {
      public int displayid {get;set;} //display id
      public displayLayout layout {get;set;} //stretched, letterboxed, side by side
      public double xpos {get;set;} //xpos on screen
      public double ypos {get;set;} //ypos on screen
      public double height {get;set;} //height on screen
      public double width {get;set;} //width on screen
      public int rotation {get;set;} //rotation
      public bool onlyShowOnMonitor {get;set;}
      public int monitorid {get;set;}
      public string monitorHWID { get; set; }
      public string monitorName { get; set; }
      public bool showtrailers {get;set;} //show trailers y/n
      public bool showmotionposters {get;set;} //show motion posters y/n
      public bool startmaximized {get;set;}
      public int audiodevice {get;set;}
      public string audiodevicename {get;set;}
      /// <summary>
      /// displaygroupid is a string here but an int in displayGroupConfig, so linking a display to
      /// a group needs a conversion between the two.
      /// </summary>
      public string displaygroupid {get;set;}
      public bool showtrivia {get;set;}
      public bool showshowtimes {get;set;}
      public displayFunction function {get;set;}
      public string friendlyname {get;set;}
      public bool autostartcast { get; set; }
      public string castdevicename { get; set; }
      public bool isMaximized { get; set; }
      /// <summary>
      /// In a default displayConfig this is null, because a struct's default value runs no
      /// constructor. The visualOptions defaults apply only once an instance is assigned.
      /// </summary>
      public visualOptions visualoptions { get; set; }
    }

    public class displayGroupConfig {
       public displayGroupConfig() {
          displaygroupid = 0;
          friendlyname = "";
       }
       public int displaygroupid { get; set; }
        public string friendlyname { get; set; }
    }
    /// <summary>
    /// Every toggle starts true except showtrailericon, so a new instance shows every element
    /// except the trailer icon.
    /// </summary>
    public class visualOptions {
        public visualOptions() {
            showheader = true;
            showplaybackprogress = true;
            showstartendtimes = true;
            showclock = true;
            showpluginstatus = true;
            showtrailericon = false;
            showtagline = true;
            showmpaa = true;
            showstudio = true;
            showaudio = true;
            showaspect = true;
            showresolution = true;
            showrating = true;
        }

        public bool showheader { get; set; }
        public bool showplaybackprogress { get; set; }
        public bool showstartendtimes { get; set; }
        public bool showclock { get; set; }
        public bool showpluginstatus { get; set; }
        public bool showtrailericon { get; set; }
        public bool showtagline { get; set; }
        public bool showmpaa { get; set; }
        public bool showstudio { get; set; }
        public bool showaudio { get; set; }
        public bool showaspect { get; set; }
        public bool showresolution { get; set; }
        public bool showrating { get; set; }
}
    public struct scheduleConfig {
        public int scheduleid { get; set; }
        public string schedulename { get; set; }
        public bool overridetheme { get; set; }
        public bool overridesources { get; set; }
        public DateTime timespanstart { get; set; }
        public DateTime timespanend { get; set; }
        public repeatType repeat { get; set; }
        public string themepath { get; set; }
        /// <summary>
        /// Null in a default scheduleConfig until a list is assigned.
        /// </summary>
        public List<scheduleSource> sources {get;set;}
    }
    public struct scheduleSource {
        public sourceType sourcetype { get; set; }
        public string sourceName { get; set; }
    }
}
