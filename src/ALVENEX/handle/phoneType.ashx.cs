/*
 * Data shapes for call types. Three identical item classes each hold a string id, name, level,
 * parent id and uniontype. Result holds one list of each under calltype1 to calltype3, the same
 * keys phoneTypenew writes inside its result object.
 */
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace ALVENEX.handle
{
    public class calltype1Item
    {
        public string id { get; set; }

        public string calltype { get; set; }

        public string calltypelevel { get; set; }

        public string uppercalltypeid { get; set; }

        public string uniontype { get; set; }
    }
    public class calltype2Item
    {
        public string id { get; set; }

        public string calltype { get; set; }

        public string calltypelevel { get; set; }

        public string uppercalltypeid { get; set; }

        public string uniontype { get; set; }
    }

    public class calltype3Item
    {
        public string id { get; set; }

        public string calltype { get; set; }

        public string calltypelevel { get; set; }

        public string uppercalltypeid { get; set; }

        public string uniontype { get; set; }
    }
    /// <summary>
    /// Newtonsoft ignores JSON keys that have no matching property. So reading phoneTypenew's tree
    /// into Result would drop show, calltype4 and calltype5.
    /// </summary>
    public class Result
    {
        public List<calltype1Item> calltype1 { get; set; }
        public List<calltype2Item> calltype2 { get; set; }
        public List<calltype3Item> calltype3 { get; set; }
    }
}
