using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Data.SQLite;
using System.Data.SqlClient;
using VtExtensions;

namespace VisioTask
{
    /// <summary>
    /// Shares one static connection. Each item coder opens and closes it around every statement,
    /// unless isTransactionOpen is set, in which case it reuses the open connection and leaves it
    /// open.
    /// </summary>
    public class SQLiteCoder
    {
        //---------------------------------------------
        // date format in SQLight
        // appropriate for use with db;
		public const string DateFormatString = "yyyy-MM-dd HH:mm:ss.fffffff";

        static string BasePath = "";
        public static string basePath
        {
            get
            {
                // Worked out once from the executable's folder, not from the working directory.
                if (BasePath == "")
                {
                    BasePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                }
                    
                return BasePath;
            }
        }

        public static string Escape(string escapeString)
        {
            return escapeString.Escape();  
        }

        public static string UnEscape(string escapedString)
        {
            return escapedString.UnEscape();
        }

        public static string FormatDateTime(DateTime dt)
        {
            return dt.ToString(DateFormatString);
        }

        public static SQLiteConnection sqliteConnection = null;

        public static bool isTransactionOpen = false;
        /// <summary>
        /// Returns the existing connection if there is one. After a handled failure it returns
        /// null.
        /// </summary>
        public static SQLiteConnection OpenConnection()
        {
            try
            {
                if (sqliteConnection == null)
                {
                    // The database file is the one DbConnectionBuilder decides (pdm.s3db beside the executable).
                    sqliteConnection = new DataProvaiders.DbConnectionBuilder().CreateConnection();
                    sqliteConnection.Open();
                    return sqliteConnection;
                }
                return sqliteConnection;
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OpenConnection", true);
            }
            return null;
        }

        public static void CloseConnection()
        {
            if (sqliteConnection != null)
            {
                sqliteConnection.Close();
                sqliteConnection.Dispose();
                sqliteConnection = null;
            }
        }

        /// <summary>
        /// Runs on the shared connection, so OpenConnection must be called first. The flag tells
        /// the coders to keep the connection open between statements.
        /// </summary>
        public static void BeginTransaction()
        {
            SQLiteCommand sqliteCmd = new SQLiteCommand(sqliteConnection);
            sqliteCmd.CommandText = "BEGIN TRANSACTION";
            sqliteCmd.ExecuteScalar();
            isTransactionOpen = true;
        }

        public static void CommitTransaction()
        {
            SQLiteCommand sqliteCmd = new SQLiteCommand(sqliteConnection);
            sqliteCmd.CommandText = "COMMIT TRANSACTION";
            sqliteCmd.ExecuteScalar();
            // Clearing the flag makes the coders close the connection after each statement again.
            isTransactionOpen = false;
        }

        public static void RollbackTransaction()
        {
            SQLiteCommand sqliteCmd = new SQLiteCommand(sqliteConnection);
            sqliteCmd.CommandText = "ROLLBACK TRANSACTION";
            sqliteCmd.ExecuteScalar();
            isTransactionOpen = false;
        }

        /// <summary>
        /// Percent signs become spaces, so no term carries one. Runs of spaces produce no empty
        /// terms, for example "a%b  c" gives a, b, c.
        /// </summary>
        private static void AddSplittedLines(List<string> lines, string splitted)
        {
            try
            {
                string[] temp = splitted.Replace('%',' ').Split(new char[] { ' ' });
                foreach (string s in temp)
                {
                    if (s.Length > 0)
                    {
                        lines.Add(s);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AddSplittedLines", true);
            }
        }

        private static bool IsSeparator(char isSeparatorChar)
        {
            try
            {
                if (isSeparatorChar == '\'' || isSeparatorChar == '\"')
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "IsSeparator", true);
            }
            
            return false;
        }
        
        /// <summary>
        /// Splits on spaces, but text between matching quotes of the same kind stays one term. For
        /// example, foo "bar baz" 'x gives foo, bar baz and x, because an unclosed quote's
        /// remainder is split by spaces. A quote of the other kind inside a phrase ends that phrase
        /// and splits its text by spaces. A null string is handled and gives an empty list.
        /// </summary>
        public static List<string> ParseSearchString(string searchString)
        {
            List<string> lines = new List<string>();

            try
            {
                char searchQuote = (char)0;
                int startWord = 0;
                for (int i = 0; i < searchString.Length; i++)
                {
                    bool ofsep = IsSeparator(searchString[i]);
                    if (ofsep == true)
                    {
                        if (searchQuote == searchString[i])
                        {
                            // Inside a quoted phrase, percent signs are dropped but inner spaces
                            // are kept.
                            string part = searchString.Substring(startWord, i - startWord).Replace("%", "").Trim();
                            if (part != "")
                            {
                                lines.Add(part);
                            }
                            searchQuote = (char)0;
                            startWord = i + 1;
                        }
                        else
                        {
                            AddSplittedLines(lines, searchString.Substring(startWord, i - startWord));
                            searchQuote = searchString[i];
                            startWord = i + 1;
                        }
                    }
                }
                if (startWord < searchString.Length)
                {
                    AddSplittedLines(lines, searchString.Substring(startWord, searchString.Length - startWord));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ParseSearchString", true);
            }

            return lines;
        }
    }
}
