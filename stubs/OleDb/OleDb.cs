// Stand-in for the Windows-only System.Data.OleDb provider: the same type names, with only the
// members that DBHandler and its callers use, handing every call on to PostgreSQL through Npgsql.
using System.Data.Common;
using Npgsql;

namespace System.Data.OleDb
{
   public class OleDbConnection
   {
      string c_connectString;
      internal NpgsqlConnection c_conn;

      /// <summary>
      /// Takes an OLE DB connection string; its Provider entry names this stand-in, so it is dropped.
      /// </summary>
      public OleDbConnection(string aConnectString)
      {
         DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
         builder.ConnectionString = aConnectString;
         builder.Remove("Provider");
         c_connectString = builder.ConnectionString;
         c_conn = new NpgsqlConnection(c_connectString);
      }

      public ConnectionState State => c_conn.State;

      public void Open() => c_conn.Open();

      /// <summary>
      /// A database chosen by ChangeDatabase lasts until Close, as in an OLE DB session.
      /// </summary>
      public void Close()
      {
         c_conn.Close();
         c_conn = new NpgsqlConnection(c_connectString);
      }

      /// <summary>
      /// Keeps the current database open when the new one can't be opened.
      /// </summary>
      public void ChangeDatabase(string aDatabase)
      {
         NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(c_connectString);
         builder.Database = aDatabase;
         NpgsqlConnection conn = new NpgsqlConnection(builder.ConnectionString);
         conn.Open();
         c_conn.Close();
         c_conn = conn;
      }

      public OleDbTransaction BeginTransaction() => new OleDbTransaction(c_conn.BeginTransaction());

      public OleDbTransaction BeginTransaction(IsolationLevel aLevel) =>
         new OleDbTransaction(c_conn.BeginTransaction(aLevel));
   }

   public class OleDbTransaction
   {
      internal NpgsqlTransaction c_tran;

      internal OleDbTransaction(NpgsqlTransaction aTran)
      {
         c_tran = aTran;
      }

      public void Commit() => c_tran.Commit();

      public void Rollback() => c_tran.Rollback();
   }

   public class OleDbCommand
   {
      NpgsqlCommand c_cmd = new NpgsqlCommand();

      public OleDbCommand()
      {
      }

      public OleDbCommand(string aCommandText, OleDbConnection aConnection)
      {
         CommandText = aCommandText;
         Connection = aConnection;
      }

      public OleDbConnection Connection { get; set; }

      /// <summary>
      /// Not handed on: PostgreSQL runs every command of a connection inside its open transaction.
      /// </summary>
      public OleDbTransaction Transaction { get; set; }

      public string CommandText
      {
         get => c_cmd.CommandText;
         set => c_cmd.CommandText = value;
      }

      public NpgsqlParameterCollection Parameters => c_cmd.Parameters;

      public int ExecuteNonQuery() => Bind().ExecuteNonQuery();

      public object ExecuteScalar() => Bind().ExecuteScalar();

      public OleDbDataReader ExecuteReader() => new OleDbDataReader(Bind().ExecuteReader());

      NpgsqlCommand Bind()
      {
         c_cmd.Connection = Connection.c_conn;
         return c_cmd;
      }
   }

   public class OleDbDataReader : IDisposable
   {
      NpgsqlDataReader c_reader;

      internal OleDbDataReader(NpgsqlDataReader aReader)
      {
         c_reader = aReader;
      }

      public bool Read() => c_reader.Read();

      public object this[int aIndex] => c_reader[aIndex];

      public void Dispose() => c_reader.Dispose();
   }

   public class OleDbDataAdapter
   {
      NpgsqlDataAdapter c_adapter;

      public OleDbDataAdapter(string aCommandText, OleDbConnection aConnection)
      {
         c_adapter = new NpgsqlDataAdapter(aCommandText, aConnection.c_conn);
      }

      public int Fill(DataSet aDataSet) => c_adapter.Fill(aDataSet);

      public int Fill(DataSet aDataSet, string aTableName) => c_adapter.Fill(aDataSet, aTableName);
   }
}
