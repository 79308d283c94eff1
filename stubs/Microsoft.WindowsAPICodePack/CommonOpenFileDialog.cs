// Stand-in for the Windows API Code Pack's open dialog and shell objects (namespaces
// Microsoft.WindowsAPICodePack.Dialogs / .Shell / .Shell.PropertySystem), written from their use in
// MoviePoster/src (MainWindow.xaml.cs and secondaryWindow.xaml.cs pick a download location): the
// dialog is the WPF open-file dialog; a picked folder comes back as a ShellContainer, a file as a
// plain ShellObject.
using System;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public abstract class CommonFileDialog
    {
        /// <summary>The dialog exists on Windows only.</summary>
        public static bool IsPlatformSupported => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultFileName { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        private string fileName;

        public bool Multiselect { get; set; }

        public CommonFileDialogResult ShowDialog()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = Title;
            dialog.InitialDirectory = InitialDirectory;
            dialog.FileName = DefaultFileName;
            dialog.CheckPathExists = EnsurePathExists;
            dialog.ReadOnlyChecked = EnsureReadOnly;
            dialog.Multiselect = Multiselect;
            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            fileName = dialog.FileName;
            return CommonFileDialogResult.Ok;
        }

        /// <summary>The chosen item: a ShellContainer for a folder, otherwise a ShellObject.</summary>
        public ShellObject FileAsShellObject
        {
            get
            {
                return Directory.Exists(fileName) ? new ShellContainer(fileName) : new ShellObject(fileName);
            }
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        internal ShellObject(string parsingName)
        {
            ParsingName = parsingName;
        }

        /// <summary>The item's file system path.</summary>
        public string ParsingName { get; }
    }

    public class ShellContainer : ShellObject
    {
        internal ShellContainer(string parsingName) : base(parsingName)
        {
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    // Only imported by MoviePoster/src; holds one internal type so that the namespace exists.
    internal static class Marker { }
}
