/*
 * Offers a WriteLine whose body is empty, so every call discards its text.
 */
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;

namespace ValsaLix
{
    public static class TracerLog
    {
        static StreamWriter writer;

        public static void WriteLine(string text) { }
    }
}
