/*
 * One boolean per PHP cache extension; each stays false until assigned.
 */
namespace MAMP.Model
{
    public class AvailableCacheTypes
    {
        public bool apc { get; set; }
        public bool eAccelerator { get; set; }
        public bool xCache { get; set; }
        public bool OPcache { get; set; }
        public bool apcu { get; set; }
    }
}
