using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests.Support
{
    /// <summary>
    /// Mono has no WPF. Types of the project that only hold WPF-typed fields (PosterDisplayObject's
    /// BitmapImage fields) load once the WPF reference assemblies' metadata is at hand; Mono refuses
    /// assemblies marked as reference assemblies, so the mark is renamed in memory. No WPF code runs.
    /// WindowsBase is loaded up front: Mono's own WindowsBase lacks the types PresentationCore's
    /// classes are built on (e.g. a ShaderEffect-typed field of PosterController).
    /// </summary>
    internal static class WpfReferenceMetadata
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Enable()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wpfref");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => load(Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll"));
            load(Path.Combine(folder, "WindowsBase.dll"));
        }

        static Assembly load(string path)
        {
            if (!File.Exists(path))
                return null;
            byte[] image = File.ReadAllBytes(path);
            byte[] mark = Encoding.ASCII.GetBytes("ReferenceAssemblyAttribute");
            for (int i = 0; i + mark.Length <= image.Length; i++)
            {
                int j = 0;
                while (j < mark.Length && image[i + j] == mark[j]) j++;
                if (j == mark.Length) image[i + mark.Length - 1] = (byte)'X';
            }
            return Assembly.Load(image);
        }
    }
}
