using System;
using System.IO;
using Microsoft.Win32;
using MagicMirrorRegistryReader;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 27: MMID.value() reads HKLM\Software\MagicMirror\MMID. Mono keeps the registry in files
    // under MONO_REGISTRY_PATH, which MonoEnvironment points at a folder of the test run.
    [Collection("Registry")]
    public class RegistryReaderTests
    {
        static RegistryReaderTests()
        {
            var dir = Path.Combine(Path.GetTempPath(), "mm-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
        }

        [Fact]
        public void ValueReadsTheMMIDThatWasSet()
        {
            using (var key = Registry.LocalMachine.CreateSubKey("Software\\MagicMirror"))
                key.SetValue("MMID", "MM-0042");
            Assert.Equal("MM-0042", MMID.value());
        }

        [Fact]
        public void ValueIsEmptyWithoutTheKey()
        {
            Registry.LocalMachine.DeleteSubKeyTree("Software\\MagicMirror", false);
            Assert.Equal("", MMID.value());
        }
    }
}
