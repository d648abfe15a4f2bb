/*
 * Data class grouping a list of SrvInfo entries under a name and a tag.
 */
using System;
using System.Collections.Generic;

namespace VelleLio
{
    public class GroupData
    {
        public List<SrvInfo> serverList { get; set; }
        public String name { get; set; }
        public String tag { get; set; }
    }
}
