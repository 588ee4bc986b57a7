using MAMP.Utility.ServiceHelper;

namespace MAMP.Model
{
    /// <summary>
    /// PHP connection settings for concrete web server classes. Being protected, they can only be
    /// read or set by subclasses.
    /// </summary>
    public abstract class BaseWebServer
    {
        protected string PhpVersion { get; set; }
        protected string PhpConf { get; set; }
        protected string PhpHost { get; set; }
        protected int PhpCGIPort { get; set; }
        protected HandleRequest request { get; set; }
    }
}
