/*
 * Maps MySQL upgrade text to a MySQLVersion by its leading prefix, so "5.6.10" gives Version56.
 */
using System;
using MAMP.Model;

namespace MAMP.Utility{
	public class MySQLUpgradeInfo{
		public static MySQLVersion GetMySQLVersionFromUpgradeText(string text){
			if (text.StartsWith("5.5"))
				return MySQLVersion.Version55;
			if (text.StartsWith("5.6"))
				return MySQLVersion.Version56;
			if (text.StartsWith("5.7"))
				return MySQLVersion.Version57;
			// Any other start, such as "8.0", gives VersionUnknown.
			return MySQLVersion.VersionUnknown;
		}
	}
}
