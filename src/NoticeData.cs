/*
 * Data class pairing a title string with a url string.
 */
using System;

namespace VelleLio
{
    public class NoticeData
    {
        public String title { get; set; }
        public String url { get; set; }
    } 
}
