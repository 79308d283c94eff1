using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests.Support
{
    // A test leaves no thread behind: once a plug-in is told to stop (stopListening aborts its
    // threads), the test waits for the threads it keeps in its fields to end.
    static class Threads
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static object Field(object owner, string name) => owner.GetType().GetField(name, Fields).GetValue(owner);

        internal static void Join(object owner)
        {
            foreach (FieldInfo f in owner.GetType().GetFields(Fields))
                if (f.FieldType == typeof(Thread) && f.GetValue(owner) is Thread t)
                    Assert.True(t.Join(30000), owner.GetType().Name + "." + f.Name + " still runs");
        }
    }
}
