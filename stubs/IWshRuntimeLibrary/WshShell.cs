// Stand-in for the Windows Script Host object model COM interop (IWshRuntimeLibrary), written from its
// use in MoviePoster/src/SettingsWindow.cs (the "run at start" shortcut in the Startup folder): the
// shortcut is made through the "WScript.Shell" COM object by late binding, so it works where Windows
// Script Host exists and throws elsewhere.
using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    public interface IWshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { set; }
        string Description { set; }
        void Save();
    }

    public class WshShellClass : IWshShell
    {
        /// <summary>Opens the .lnk file (an existing one is read) as an IWshShortcut.</summary>
        public object CreateShortcut(string PathLink)
        {
            Type type = Type.GetTypeFromProgID("WScript.Shell", true);
            object shell = Activator.CreateInstance(type);
            return new WshShortcut(type.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { PathLink }));
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly object link;

        internal WshShortcut(object link)
        {
            this.link = link;
        }

        public string TargetPath
        {
            get { return (string)Get("TargetPath"); }
            set { Set("TargetPath", value); }
        }

        public string WorkingDirectory
        {
            set { Set("WorkingDirectory", value); }
        }

        public string Description
        {
            set { Set("Description", value); }
        }

        public void Save()
        {
            link.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
        }

        private object Get(string name)
        {
            return link.GetType().InvokeMember(name, BindingFlags.GetProperty, null, link, null);
        }

        private void Set(string name, object value)
        {
            link.GetType().InvokeMember(name, BindingFlags.SetProperty, null, link, new[] { value });
        }
    }
}
