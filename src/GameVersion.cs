/*
 * Data class carrying one version string as a settable property.
 */
using System;

namespace VelleLio
{
    public class GameVersion
    {
        public String version { get; set; }
    } 
}
