using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using DBHandler;
using Xunit;

public class OleDBHandlerTests
{
   const string Connection =
      "Provider=PostgreSQL;Host=localhost;Database=dbhandler;Username=postgres;Password=postgres";

   /// <summary>
   /// A handler over a new table aTable (v int) holding the values aValues.
   /// </summary>
   static OleDBHandler WithTable(string aTable, params int[] aValues)
   {
      OleDBHandler db = new OleDBHandler(Connection);
      // Both statements share one command text, and dropping the table first lets a rerun start
      // empty.
      Assert.True(db.ExecuteNonQuery($"DROP TABLE IF EXISTS {aTable}; CREATE TABLE {aTable} (v int)"));
      foreach (int value in aValues)
      {
         // The command gets no connection here, so the handler has to attach its own for the
         // insert to succeed.
         OleDbCommand cmd = new OleDbCommand();
         cmd.CommandText = $"INSERT INTO {aTable} VALUES (@v)";
         cmd.Parameters.AddWithValue("v", value);
         Assert.True(db.ExecuteNonQuery(cmd));
      }
      return db;
   }

   [Fact]
   public void ConnectsFromApplicationConfiguration()
   {
      Assert.Equal("dbhandler", new OleDBHandler().ExecuteScalar("SELECT current_database()"));
   }

   [Fact]
   public void OpenKeepsOneSessionUntilClose()
   {
      OleDBHandler db = new OleDBHandler(Connection);
      // Open keeps one session, so the temp table created next stays visible to the count query.
      db.Open();
      Assert.True(db.ExecuteNonQuery("CREATE TEMP TABLE session_t (v int)"));
      // count(*) is bigint, so it comes back boxed as a long.
      Assert.Equal(0L, db.ExecuteScalar("SELECT count(*) FROM session_t"));
      db.Close();
      // A temp table lives only in its session, so after Close the query fails and ExecuteScalar
      // gives null rather than 0.
      Assert.Null(db.ExecuteScalar("SELECT count(*) FROM session_t"));
   }

   [Fact]
   public void ExecuteNonQueryRunsTextAndParameterizedCommands()
   {
      OleDBHandler db = WithTable("nonquery_t", 7);
      Assert.True(db.ExecuteNonQuery("UPDATE nonquery_t SET v = v + 1"));
      // 7 plus 1 gives 8, and the int column comes back as an int.
      Assert.Equal(8, db.ExecuteScalar("SELECT v FROM nonquery_t"));
   }

   [Fact]
   public void ExecuteScalarReturnsTheFirstValue()
   {
      // Only the first value, 42, is returned and 43 is dropped.
      Assert.Equal(42, new OleDBHandler(Connection).ExecuteScalar("SELECT 42, 43"));
   }

   [Fact]
   public void ExecuteReaderReturnsTheRows()
   {
      OleDBHandler db = WithTable("reader_t", 1, 2);
      List<object> values = new List<object>();
      using (OleDbDataReader reader = db.ExecuteReader("SELECT v FROM reader_t ORDER BY v"))
      {
         while (reader.Read()) values.Add(reader[0]);
      }
      db.Close();
      Assert.Equal(new object[] { 1, 2 }, values);
   }

   [Fact]
   public void ExecuteWithQueryFillsDataSets()
   {
      OleDBHandler db = WithTable("dataset_t", 1, 2);
      // A DataSet filled without a table name names its first table Table.
      Assert.Equal(2, db.ExecuteWithQuery("SELECT v FROM dataset_t").Tables["Table"].Rows.Count);
      Assert.Equal(2, db.ExecuteWithQuery("SELECT v FROM dataset_t", "named").Tables["named"].Rows.Count);
      DataSet mine = new DataSet();
      // The caller's DataSet is filled and handed back as the same object.
      Assert.Same(mine, db.ExecuteWithQuery("SELECT v FROM dataset_t", mine, "mine"));
      Assert.Equal(2, mine.Tables["mine"].Rows.Count);
   }

   [Fact]
   public void TransactionsCommitAndRollBack()
   {
      OleDBHandler db = WithTable("tran_t");
      db.BeginTransaction();
      Assert.True(db.ExecuteNonQuery("INSERT INTO tran_t VALUES (1)"));
      Assert.True(db.Commit());
      Assert.Equal(1L, db.ExecuteScalar("SELECT count(*) FROM tran_t"));
      db.Close();
      db.BeginTransaction(IsolationLevel.Serializable);
      // SHOW reports the level the server actually runs, so it proves the argument reached
      // PostgreSQL.
      Assert.Equal("serializable", db.ExecuteScalar("SHOW transaction_isolation"));
      Assert.True(db.ExecuteNonQuery("INSERT INTO tran_t VALUES (2)"));
      // The uncommitted row 2 is visible inside the transaction, so each fill form sees two rows.
      Assert.Equal(2, db.ExecuteWithQuery("SELECT v FROM tran_t").Tables[0].Rows.Count);
      Assert.Equal(2, db.ExecuteWithQuery("SELECT v FROM tran_t", "t").Tables["t"].Rows.Count);
      Assert.Equal(2, db.ExecuteWithQuery("SELECT v FROM tran_t", new DataSet(), "t").Tables["t"].Rows.Count);
      Assert.True(db.RollBack());
      // Rollback discards row 2 and leaves the committed row 1.
      Assert.Equal(1L, db.ExecuteScalar("SELECT count(*) FROM tran_t"));
      db.Close();
      // A transaction that Close ended leaves later calls outside any transaction.
      db.BeginTransaction();
      db.Close();
      Assert.Equal(1L, db.ExecuteScalar("SELECT count(*) FROM tran_t"));
   }

   [Fact]
   public void ChangeDatabaseLastsUntilClose()
   {
      OleDBHandler db = new OleDBHandler(Connection);
      Assert.True(db.ChangeDatabase("dbhandler2"));
      Assert.Equal("dbhandler2", db.ExecuteScalar("SELECT current_database()"));
      db.Close();
      // Close drops the chosen database, so the handler reconnects to dbhandler.
      Assert.Equal("dbhandler", db.ExecuteScalar("SELECT current_database()"));
   }

   [Fact]
   public void FailuresGiveFalseOrNullAndSetLastException()
   {
      OleDBHandler db = new OleDBHandler(Connection);
      // Each entry returns null on failure, and the bool methods are wrapped to return the text
      // when they succeed.
      Func<string, object>[] calls =
      {
         s => db.ExecuteNonQuery(s) ? s : null,
         s => db.ExecuteNonQuery(new OleDbCommand(s, null)) ? s : null,
         db.ExecuteScalar,
         db.ExecuteReader,
         db.ExecuteWithQuery,
         s => db.ExecuteWithQuery(s, "t"),
         s => db.ExecuteWithQuery(s, new DataSet(), "t"),
      };
      for (int i = 0; i < calls.Length; i++)
      {
         // Each call names its own missing table, so the message check shows that this call
         // replaced LastException.
         Assert.Null(calls[i]("SELECT * FROM missing_" + i));
         Assert.Contains("missing_" + i, db.LastException.Message);
      }
      Assert.False(db.ChangeDatabase("missing_database"));
      Assert.Contains("missing_database", db.LastException.Message);
      db.Close();
   }

   [Fact]
   public void CommitAndRollBackWithoutTransactionGiveFalse()
   {
      OleDBHandler db = new OleDBHandler(Connection);
      Assert.False(db.Commit());
      Assert.False(db.RollBack());
      // Without a pending transaction both calls fail quietly and record no exception.
      Assert.Null(db.LastException);
   }

   [Fact]
   public void OpenThatCannotConnectThrows()
   {
      OleDBHandler db = new OleDBHandler("Provider=PostgreSQL;Host=localhost;Port=1;Username=postgres");
      // Open lets a connection failure escape rather than returning false.
      Assert.ThrowsAny<Exception>(() => db.Open());
   }
}
