/*
 * Data classes for a server list: SrvList holds SrvInfo entries, SrvGroup name-and-tag pairs,
 * whitelist and referArr string lists, a refer string and a raw custom JObject. Costom holds three
 * URL strings and is not referenced by SrvList, whose custom stays untyped.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace VelleLio
{
    public class SrvGroup
    {
        public String name { get; set; }
        public String tag { get; set; }
    }
    public class Costom
    {
        public String clientIPUrl { get; set; }
        public String announceUrl { get; set; }
        public String roleinfoUrl { get; set; }
    }
    public class SrvList
    {
        public String refer { get; set; }
        public IList<SrvInfo> serverData { get; set; }
        public IList<SrvGroup> serverGroup { get; set; }
        public List<String> whitelist { get; set; }
        public List<string> referArr { get; set; }
        public JObject custom { get; set; }
    } 
}
