/*
 * Plain data holder for a version string and a Win string.
 */
using System;

namespace LanreRel.Main.Models
{
    public class VersionUpdater
    {
        public string Version { get; set; }
        public string Win { get; set; }
    }
}
