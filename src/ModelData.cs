/*
 * Data class describing one entry of ModelList.modData: an id and names, a srvlist string, operid
 * and gid, several URL strings, pwd, agreement and an integer openday. Every member except openday
 * is a string, so a default instance holds null in each of those and zero in openday.
 */
using System;

namespace VelleLio
{
    public class ModelData
    {
        public String id { get; set; }
        public String name { get; set; }
        public String gameName { get; set; }
        public String srvlist { get; set; }
        public String operid { get; set; }
        public String winURL { get; set; }
        public String imageURL { get; set; }
        public String noticeRUL { get; set; }
        public String noticeMoreURL { get; set; }
        public String homeURL { get; set; }
        public String rechargeURL { get; set; }
        public String strategyURL { get; set; }
        public String helpURL { get; set; }
        public String realName { get; set; }
        public String giftUrl { get; set; }
        public String register { get; set; }
        public String gid { get; set; }
        public String pwd { get; set; }
        public String agreement { get; set; }
        public int openday { get; set; }
    } 
}
