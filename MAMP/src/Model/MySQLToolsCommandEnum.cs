/*
 * Enumerates three tool commands: verify, repair and update.
 */
using MAMP.Interfaces;
using MAMP.Utility.ServiceHelper;
using MAMP.Properties;
using System.Windows;

namespace MAMP.Model
{
    public enum MySQLToolsCommandEnum
    {
        verify,
        repair,
        update
    }
}
