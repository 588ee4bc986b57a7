/*
 * Enumerates three named version values plus a separate VersionUnknown member.
 */
using MAMP.Properties;
using MAMP.Interfaces;
using System.Windows;
using MAMP.Utility.ServiceHelper;

namespace MAMP.Model
{
    public enum MySQLVersion
    {
        Version55,
        Version56,
        Version57,
        VersionUnknown
    }
}
