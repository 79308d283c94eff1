using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("Tests.Support.WpfReferenceMetadata", "Tests")]
// One test at a time: the tests set process-wide state (the web proxy, the program's static
// settings and folders), and Mono can crash when one thread loads an assembly while another adds
// to the search path (AppendPrivatePath in the plug-in import).
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Support
{
    /// <summary>
    /// Mono has no WPF. Types of the project that only hold WPF-typed fields (PosterDisplayObject's
    /// BitmapImage fields) load once the WPF reference assemblies' metadata is at hand; Mono refuses
    /// assemblies marked as reference assemblies, so the mark is renamed in memory. No WPF code runs.
    /// WindowsBase is loaded up front: Mono's own WindowsBase lacks the types PresentationCore's
    /// classes are built on (e.g. a ShaderEffect-typed field of PosterController). xunit makes this
    /// test framework in the test domain before it touches any test class, so every class, run
    /// alone or with the others, finds the metadata.
    /// </summary>
    public class WpfReferenceMetadata : XunitTestFramework
    {
        static bool loaded;

        public WpfReferenceMetadata(IMessageSink sink) : base(sink)
        {
            if (loaded)
                return;
            loaded = true;
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wpfref");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => load(Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll"));
            load(Path.Combine(folder, "WindowsBase.dll"));
            // Mono binds a name to the first assembly of that name loaded by any means: the tests'
            // own references (the plug-ins among them) are bound to the copies beside the tests now,
            // before the plug-in import test loads the Plugins\ copies of the same names.
            foreach (AssemblyName reference in typeof(WpfReferenceMetadata).Assembly.GetReferencedAssemblies())
                Assembly.Load(reference);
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
