/*
 * Data class wrapping a list of ImageData entries in the property flash.
 */
using System.Collections.Generic;

namespace VelleLio
{
    public class ImageList
    {
        public IList<ImageData> flash { get; set; }
    } 
}
