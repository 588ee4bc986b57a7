/*
 * Pairs a port number with a MySQL password for a MAMP PRO process.
 */
namespace MAMP.Model
{
    public class MAMPPROProcessData
    {
        public int port { get; set; }
        public string mysqlpass { get; set; }
    }
}
