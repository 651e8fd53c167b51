/*
 * Byte codes naming kinds of SQL Server database objects.
 */
namespace FENVOTRO.Module.DatabaseUpdate {
	public enum En_SqlObjectProperty : byte { IsForeignKey = 0, IsProcedure = 1, IsTrigger = 2, IsUserTable = 3, IsView = 4, IsScalarFunction = 5, IsTableFunction = 6 }
}
