/*
 * Data class wrapping a list of NoticeData entries in the property news.
 */
using System.Collections.Generic;

namespace VelleLio
{
    public class NoticeList
    {
        public IList<NoticeData> news { get; set; }
    } 
}
