/*
 * Lists the supported database kinds, which serialize to JSON by name, such as "Postgres", rather
 * than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace aqua.DataAccess
{
	// see https://stackoverflow.com/a/18623025
	[JsonConverter(typeof(StringEnumConverter))]
	public enum DBType
	{
		MSSQL = 0,
		OracleNative = 1,
		OracleManaged = 2,
		Postgres = 3
	}
}
