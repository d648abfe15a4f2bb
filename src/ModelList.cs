/*
 * Data class wrapping a list of ModelData in modData, alongside the strings resVer, refer,
 * urlsuffix, currVersion, reviewVersion and GetRegtimeUrl.
 */
using System;
using System.Collections.Generic;

namespace VelleLio
{
    public class ModelList
    {
        public String resVer { get; set; }
        public String refer { get; set; }
        public String urlsuffix { get; set; }
        public String currVersion { get; set; }
        public String reviewVersion { get; set; }
        public IList<ModelData> modData { get; set; }
        public String GetRegtimeUrl { get; set; }
    }   
}
