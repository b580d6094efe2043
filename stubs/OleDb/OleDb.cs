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
      /// The pending transaction; whatever ends it sets this back to null.
      /// </summary>
      internal OleDbTransaction c_tran;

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
         c_tran = null;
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
         c_tran = null;
      }

      public OleDbTransaction BeginTransaction() =>
         c_tran = new OleDbTransaction(this, c_conn.BeginTransaction());

      public OleDbTransaction BeginTransaction(IsolationLevel aLevel) =>
         c_tran = new OleDbTransaction(this, c_conn.BeginTransaction(aLevel));
   }

   public class OleDbTransaction
   {
      internal NpgsqlTransaction c_tran;
      OleDbConnection c_conn;

      internal OleDbTransaction(OleDbConnection aConnection, NpgsqlTransaction aTran)
      {
         c_conn = aConnection;
         c_tran = aTran;
      }

      public void Commit()
      {
         c_tran.Commit();
         c_conn.c_tran = null;
      }

      public void Rollback()
      {
         c_tran.Rollback();
         c_conn.c_tran = null;
      }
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
      /// As in OLE DB, it must be the connection's pending transaction, and null when none is
      /// pending; PostgreSQL then runs the command inside that transaction.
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

      internal NpgsqlCommand Bind()
      {
         if (Transaction != Connection.c_tran)
            throw new InvalidOperationException("The command's Transaction is not the pending one.");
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
      public OleDbDataAdapter(string aCommandText, OleDbConnection aConnection)
      {
         SelectCommand = new OleDbCommand(aCommandText, aConnection);
      }

      public OleDbCommand SelectCommand { get; }

      public int Fill(DataSet aDataSet) =>
         new NpgsqlDataAdapter(SelectCommand.Bind()).Fill(aDataSet);

      public int Fill(DataSet aDataSet, string aTableName) =>
         new NpgsqlDataAdapter(SelectCommand.Bind()).Fill(aDataSet, aTableName);
   }
}
