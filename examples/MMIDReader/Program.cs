using System;
using MagicMirrorRegistryReader;

namespace MMIDReader
{
    // Prints HKLM\Software\MagicMirror\MMID (under Mono: the registry files, MONO_REGISTRY_PATH if set).
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine(MMID.value());
        }
    }
}
