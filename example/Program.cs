/*
 * Sends each command-line argument to the handler, treating it as a query when it starts with
 * SELECT and printing that result's first table row by row with bars between values, then stops at
 * the first failure, reports the handler's last error and returns exit code 1.
 */
using System;
using System.Data;
using DBHandler;

namespace Example
{
   /// <summary>
   /// Runs each SQL statement on the command line against the database that App.config names.
   /// </summary>
   class Program
   {
      static int Main(string[] aStatements)
      {
         OleDBHandler db = new OleDBHandler();
         int result = 0;
         foreach (string statement in aStatements)
         {
            bool ok;
            if (statement.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
            {
               DataSet ds = db.ExecuteWithQuery(statement);
               ok = ds != null;
               if (ok)
                  foreach (DataRow row in ds.Tables[0].Rows)
                     Console.WriteLine(String.Join(" | ", row.ItemArray));
            }
            else
               ok = db.ExecuteNonQuery(statement);

            if (!ok)
            {
               Console.Error.WriteLine(db.LastException.Message);
               result = 1;
               break;
            }
         }
         // The loop only breaks, so Close also runs after a failure.
         db.Close();
         return result;
      }
   }
}
