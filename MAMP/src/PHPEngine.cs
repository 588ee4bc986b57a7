using System;
using System.Collections.ObjectModel;
using MAMP.Model;
using MAMP.Utility;

namespace MAMP
{
    /// <summary>
    /// The lowest (id 0) and highest (id 1) PHP version folders, each with its caches.
    /// </summary>
    public class PHPEngine
    {
        public PHPVersionMAMP minphp { get; set; }
        public PHPVersionMAMP maxphp { get; set; }

        public PHPEngine(Parser parser)
        {
            minphp = CreateVersion(parser.GetPhpMin());
            maxphp = CreateVersion(parser.GetPhpMax());
        }

        /// <summary>
        /// Lists every cache the Parser knows; one counts as enabled when the version's ext folder
        /// holds its library.
        /// </summary>
        private PHPVersionMAMP CreateVersion(string name)
        {
            PHPVersionMAMP version = new PHPVersionMAMP();
            version.name = name;
            version.CacheUnit = new ObservableCollection<PHPCaches>();
            foreach (Parser.phpCaches cache in Enum.GetValues(typeof(Parser.phpCaches)))
            {
                PHPCaches unit = new PHPCaches();
                unit.name = cache.ToString();
                unit.IsEnabled = cache == Parser.phpCaches.nocache || FileManager.FileExists(Settings.GetBaseMampPath() + @"bin\php\" + name + @"\ext\php_" + unit.name + ".dll");
                version.CacheUnit.Add(unit);
            }
            return version;
        }

        private PHPVersionMAMP GetVersion(int phpVersionId)
        {
            return phpVersionId == 0 ? minphp : maxphp;
        }

        public string GetVersionName(int phpVersionId, int phpCacheId)
        {
            return GetVersion(phpVersionId).name;
        }

        public string GetCacheName(int phpVersionId, int phpCacheId)
        {
            return GetVersion(phpVersionId).CacheUnit[phpCacheId].name;
        }
    }
}
