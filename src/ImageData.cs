/*
 * Data class pairing an img string with a url string.
 */
using System;

namespace VelleLio
{
    public class ImageData
    {
        public String img { get; set; }
        public String url { get; set; }
    } 
}
