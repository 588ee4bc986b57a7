using System.Collections.ObjectModel;

namespace MAMP.Model
{
    /// <summary>
    /// A PHP version folder of the install folder and the caches it offers.
    /// </summary>
    public class PHPVersionMAMP
    {
        public string name { get; set; }
        public ObservableCollection<PHPCaches> CacheUnit { get; set; }
    }
}
