/*
 * Enumerates two database kinds: MSSQL and Access.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
namespace DevExpress.EasyTest.Framework
{
    public enum DBType
    {
        MSSQL,
        Access
    }
}
