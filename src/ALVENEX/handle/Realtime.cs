/*
 * Seven settable string properties with no logic. Values are kept as text, so any numeric parsing
 * is left to the reader.
 */
namespace ALVENEX.handle
{
    public class Realtime
    {
        public string temperature { get; set; }
        public string humidity { get; set; }
        public string info { get; set; }
        public string wid { get; set; }
        public string direct { get; set; }
        public string power { get; set; }
        public string aqi { get; set; }
    }
}
