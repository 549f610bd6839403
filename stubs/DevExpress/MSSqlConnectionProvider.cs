// Stand-in for the part of DevExpress's XPO that OblaVo.Filters.Conditions uses: the SQL Server
// provider type, which 006's custom functions only compare a provider type against.
namespace DevExpress.Xpo.DB
{
	public class MSSqlConnectionProvider
	{
	}
}
