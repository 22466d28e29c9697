// Stand-in for LibVLCSharp's LibVLC instance, written for this project: keeps the options it is
// given; media and players are made against it.
using System;

namespace LibVLCSharp
{
    public class LibVLC : IDisposable
    {
        public LibVLC(params string[] options)
        {
            Options = options ?? new string[0];
        }

        internal string[] Options { get; private set; }

        public void Dispose()
        {
        }
    }
}
