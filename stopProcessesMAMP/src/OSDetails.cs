/*
 * Plain data holder for an OS version number and two compatibility flags; it contains no logic.
 */
namespace stopProcessesMAMP
{
    public class OSDetails
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public bool tooOldOS { get; set; }
        public bool VistaOrNewer { get; set; }
    }
}
