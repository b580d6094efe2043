/*
 * Wraps one OLE DB connection, one reusable command and an optional transaction behind methods
 * that run SQL text and signal failure by return value (false or null) rather than by throwing.
 * Most execute methods open the connection only if it is closed and close it again only if they
 * opened it, so after Open or BeginTransaction it stays open across calls. A transaction from
 * BeginTransaction is attached to the shared command and to each per-call command or adapter until
 * Commit, RollBack or Close clears it. Caught errors are kept for LastException, which is replaced
 * by the next failure and never reset on success.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.OleDb;

namespace DBHandler
{
   public class OleDBHandler
   {
      /// <summary>
      /// Current transaction, or null; while set, every execute method enlists its command in it.
      /// </summary>
      OleDbTransaction c_tran;
      Exception c_exc;
      OleDbConnection c_conn;
      /// <summary>
      /// Shared command used by ExecuteNonQuery(string) and ExecuteScalar; each call overwrites its
      /// CommandText.
      /// </summary>
      OleDbCommand c_cmd;
      /// <summary>
      /// Takes its connection string from GetConnectString, that is, from application settings.
      /// </summary>
      public OleDBHandler()
      {
         // connect with Application Configuration
         c_conn = new OleDbConnection(GetConnectString());
         c_cmd = new OleDbCommand();
         c_cmd.Connection = c_conn;
         c_exc = null;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="ConnectString">Connection information</param>
      public OleDBHandler(string ConnectString)
      {
         c_conn = new OleDbConnection(ConnectString);
         c_cmd = new OleDbCommand();
         c_cmd.Connection = c_conn;
         c_exc = null;
      }

      public void BeginTransaction()
      {
         // connect with database
         if (c_conn.State == ConnectionState.Closed) c_conn.Open();

         // Leaves the connection open afterwards, so later calls see wasClosed as false and do not
         // close it mid-transaction.
         c_tran = c_conn.BeginTransaction();

         // Only the shared command is bound here; commands and adapters created per call pick up
         // c_tran themselves.
         c_cmd.Transaction = c_tran;
      }

      public void BeginTransaction(IsolationLevel iso) 
      {
         // connect with database
         if (c_conn.State == ConnectionState.Closed) c_conn.Open();

         c_tran = c_conn.BeginTransaction(iso);

         c_cmd.Transaction = c_tran;
      }

      /// <summary>
      /// The connection is opened outside the try and left open; a failure to open is thrown, not
      /// stored.
      /// </summary>
      public bool ChangeDatabase(string database)
      {
         // connect with database
         if (c_conn.State == ConnectionState.Closed) c_conn.Open();
         try
         {
            c_conn.ChangeDatabase(database);
            return true;
         }
         catch(Exception exc)
         {
            c_exc = exc;
            return false;
         }
      }

      public void Close()
      {
         // Drops the transaction reference without calling Commit, so the caller must commit
         // before closing to keep changes.
         if (c_conn.State != ConnectionState.Closed) c_conn.Close();
         c_tran = null;
         c_cmd.Transaction = null;
      }

      public bool Commit()
      {
         // Returns false with no transaction; if Commit throws, c_tran stays set, so RollBack can
         // still be called.
         if  (c_tran !=null)
            // End a transaction
            try 
            {
               c_tran.Commit();
               c_tran = null;
               c_cmd.Transaction = null;
               return true;
            }
            catch (Exception exc)
            {
               c_exc = exc;
               return false;
            }
         else
            return false;
      }

      /// <summary>
      /// Rebinds the caller's command to this connection before running it.
      /// </summary>
      public bool ExecuteNonQuery(OleDbCommand aSqlCommand)
      {
         // Execute a command that won't have result sets

         bool wasClosed = c_conn.State == ConnectionState.Closed;
         // Example: after BeginTransaction the connection is already open, wasClosed is false, and
         // the finally block leaves it open.
         if (wasClosed) c_conn.Open();
         
         aSqlCommand.Connection = c_conn;

         // in case of launch a transaction
         if (c_tran != null)
            aSqlCommand.Transaction = c_tran;

         try
         {
            aSqlCommand.ExecuteNonQuery();
            return true;
         }
         catch(Exception exc)
         {
            c_exc = exc;
            return false;
         }
         finally
         {
            if (wasClosed) c_conn.Close();
         }
      }

      /// <summary>
      /// Runs through the shared command, so it joins any transaction bound in BeginTransaction.
      /// </summary>
      public bool ExecuteNonQuery(string aCommandText)
      {
         // connect with database
         bool wasClosed = c_conn.State == ConnectionState.Closed;
         if (wasClosed) c_conn.Open();

         // wrap the command
         c_cmd.CommandText = aCommandText;

         try
         {
            c_cmd.ExecuteNonQuery();
            return true;
         }
         catch(Exception exc)
         {
            c_exc = exc;
            return false;
         }
         finally
         {
            if (wasClosed) c_conn.Close();
         }
      }

      /// <summary>
      /// Unlike the other execute methods it never closes the connection, because the returned
      /// reader still reads from it; the caller finishes with Close.
      /// </summary>
      public OleDbDataReader ExecuteReader(string aCommandText)
      {
         // connect with database
         if (c_conn.State == ConnectionState.Closed) c_conn.Open();

         try
         {
            // wrapper of the command
            OleDbCommand cmd = new OleDbCommand(aCommandText, c_conn);

            // in case of launch a transaction
            if (c_tran != null)
               cmd.Transaction = c_tran;

            // execute the command
            return cmd.ExecuteReader();
         }
         catch(Exception exc)
         {
            c_exc = exc;
            // Null signals failure here; the reason is in LastException.
            return null;
         }
      }

      /// <summary>
      /// A null result can mean either an error or a query with no rows, so callers must check
      /// LastException to tell them apart.
      /// </summary>
      public object ExecuteScalar(string aCommandText)
      {
         // connect with database
			bool wasClosed = c_conn.State == ConnectionState.Closed;
			if (wasClosed) c_conn.Open();

			// wrapper of the command
			c_cmd.CommandText = aCommandText;

         try
         {
            // execute the command
            return c_cmd.ExecuteScalar();
         }
         catch(Exception exc)
         {
            c_exc = exc;
            return null;
         }
         finally
         {
            // Close connection
            if (wasClosed) c_conn.Close();
         }
      }


      /// <summary>
      /// Fill with no table name puts the rows in a table with the adapter's default name.
      /// </summary>
      public DataSet ExecuteWithQuery(string aCommandText) 
      {
         // connect with database
         bool wasClosed = c_conn.State == ConnectionState.Closed;
         if (wasClosed) c_conn.Open();
         try
         {
            // wrapper of the command
            OleDbDataAdapter da = new OleDbDataAdapter(aCommandText, c_conn);
            // in case of launch a transaction
            if (c_tran != null)
               da.SelectCommand.Transaction = c_tran;
            DataSet ds = new DataSet();
            da.Fill(ds);
            return ds;
         }
         catch(Exception exc)
         {
            c_exc = exc;
            return null;
         }
         finally
         {
            // Close connection
            if (wasClosed) c_conn.Close();
         }
      }

      /// <summary>
      /// Same as the one-argument overload, but the result table is named aTableName.
      /// </summary>
      public DataSet ExecuteWithQuery(string aCommandText, string aTableName) 
      {
         // connect with database
         bool wasClosed = c_conn.State == ConnectionState.Closed;
         if (wasClosed) c_conn.Open();
         try
         {
            // wrapper of the command
            OleDbDataAdapter da = new OleDbDataAdapter(aCommandText, c_conn);
            // in case of launch a transaction
            if (c_tran != null)
               da.SelectCommand.Transaction = c_tran;
            DataSet ds = new DataSet();
            da.Fill(ds, aTableName);
            return ds;
         }
         catch(Exception exc)
         {
            c_exc = exc;
            return null;
         }
         finally
         {
            // Close connection
            if (wasClosed) c_conn.Close();
         }
      }

      /// <summary>
      /// Fills the caller's DataSet and returns that same instance, or null on failure.
      /// </summary>
      public DataSet ExecuteWithQuery(string aCommandText, DataSet ds, string aTableName) 
      {
         // connect with database
         bool wasClosed = c_conn.State == ConnectionState.Closed;
         if (wasClosed) c_conn.Open();
         try
         {
            // wrapper of the command
            OleDbDataAdapter da = new OleDbDataAdapter(aCommandText, c_conn);
            // in case of launch a transaction
            if (c_tran != null)
               da.SelectCommand.Transaction = c_tran;
            da.Fill(ds, aTableName);
            return ds;
         }
         catch(Exception exc)
         {
            c_exc = exc;
            return null;
         }
         finally
         {
            // Close connection
            if (wasClosed) c_conn.Close();
         }
      }

      /// <summary>
      /// Reads the "Connection" key of the application settings, mapping a missing key to
      /// String.Empty.
      /// </summary>
      public string GetConnectString()
      {
         // Read connection string from setting file
         string aConnectString = System.Configuration.ConfigurationSettings.AppSettings["Connection"];

         // Return it
         if (aConnectString == null)
            return String.Empty;
         else
            return aConnectString;
      }

      /// <summary>
      /// Keeps the connection open so that the execute methods reuse it instead of opening and
      /// closing it per call.
      /// </summary>
      public void Open()
      {
         if (c_conn.State == ConnectionState.Closed) c_conn.Open();
      }

      /// <summary>
      /// Mirrors Commit: false when no transaction is active, or when Rollback throws with c_tran
      /// left set.
      /// </summary>
      public bool RollBack()
      {
         if  (c_tran !=null)
            // End a transaction
            try 
            {
               c_tran.Rollback();
               c_tran = null;
               c_cmd.Transaction = null;
               return true;
            }
            catch (Exception exc)
            {
               c_exc = exc;
               return false;
            }
         else
            return false;
      }

      /// <summary>
      /// Last exception caught by any method; it is not cleared by later successful calls.
      /// </summary>
      public Exception LastException
      {
         get{return c_exc;}
      }
   }
}
