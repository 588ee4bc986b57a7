/*
 * Names a PHP cache and records whether it is enabled.
 */
namespace MAMP.Model
{
    public class PHPCaches
    {
        public string name { get; set; }
        public bool IsEnabled { get; set; }
    }
}
