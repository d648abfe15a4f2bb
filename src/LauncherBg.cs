/*
 * Two data classes: LauncherBg pairs an img string with a version string, and LauncherBgList wraps
 * a bg list of them.
 */
using System;
using System.Collections.Generic;

namespace VelleLio
{
    public class LauncherBg
    {
        public String img { get; set; }
        public String version { get; set; }
    }

    public class LauncherBgList
    {
        public IList<LauncherBg> bg { get; set; }
    }
}
