/*
 * Holds version "1.105"; GetAppVersion parses it, giving Major 1, Minor 105.
 */
using System;

namespace SincronizadorImendes
{
    public static class AppVersion
    {
        public const string Version = "1.105";

        public static Version GetAppVersion()
        {
            return new Version(Version);
        }
    }
}
