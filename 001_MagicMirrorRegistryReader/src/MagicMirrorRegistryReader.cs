/*
 * Reads the MMID registry value under HKLM Software\MagicMirror read-only, returning its text, or
 * an empty string on any failure.
 */
using Microsoft.Win32;
using System;

namespace MagicMirrorRegistryReader
{
    public class MagicMirror
    {
        public MagicMirror()
        {
        }
    }

    public static class MMID
    {
        public static string value()
        {
            string mmid = String.Empty;

            // A missing key or value throws on dereference, and the empty catch turns that into
            // String.Empty.
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\MagicMirror", false);
                string s = rk.GetValue("MMID").ToString();
                rk.Close();

                mmid = s;
            }
            catch (Exception)
            {
            }

            return mmid;
        }
    }
}
