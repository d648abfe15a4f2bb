/*
 * Data class describing one game server: srvip, srvid, srvname and port, plus beta, state,
 * urlsuffix and tag, each held as a string.
 */
using System;

namespace VelleLio
{
    public class SrvInfo
    {
        public String srvip { get; set; }
        public String srvid { get; set; }
        public String srvname { get; set; }
        public String port { get; set; }
        public String beta { get; set; }
        public String state { get; set; }
        public String urlsuffix { get; set; }
        public String tag { get; set; }
    } 
}
