/*
 * Keeps one SQLite file in persistentDataPath and creates it from StreamingAssets/<name>.sql when
 * it is missing or when overwrite is set. ExecuteQuery and ExecuteNonQuery each open and close
 * their own connection. transactionStart opens one connection that ExecuteNonQueryEx shares until
 * transactionCommit commits and closes it. The library's SqliteExceptions come out as the global
 * SqliteException with the same message.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

// A database file in persistentDataPath, made from its SQL script in StreamingAssets
public class SqliteDatabase
{
    private readonly string connectionString;
    /// <summary>
    /// Both fields are null outside a transaction; transactionStart sets them and CloseTransaction
    /// clears them.
    /// </summary>
    private SqliteConnection transactionConnection;
    private SqliteTransaction transaction;

    public SqliteDatabase(string dbName, bool overwrite = false)
    {
        string path = Path.Combine(Application.persistentDataPath, dbName);
        // Pooling=False: the file is closed after each call
        connectionString = new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();

        if (overwrite || !File.Exists(path))
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            if (File.Exists(path))
            {
                // With overwrite the old file is removed, so the script runs against an empty
                // database.
                File.Delete(path);
            }
            string script = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, dbName + ".sql"));
            transactionStart();
            // The whole script is one command text; Microsoft.Data.Sqlite runs each statement in
            // it in turn, all inside the one transaction.
            ExecuteNonQueryEx(script);
            transactionCommit();
        }
    }

    public DataTable ExecuteQuery(string sql)
    {
        DataTable table = new DataTable();
        try
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                // Columns are added before any row is read, so a query with no matching rows still
                // gives its column names in select order.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // INTEGER -> int, REAL -> double, TEXT -> string, NULL -> null
                        object value = reader.GetValue(i);
                        // Example: a row (7, 1.5, 'a', NULL) becomes int 7, double 1.5, "a" and
                        // null.
                        values[i] = (value is long) ? (int)(long)value : (value is DBNull) ? null : value;
                    }
                    table.AddRow(values);
                }
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            // Only the message is kept; the library's error code and the original exception are
            // not passed on.
            throw new global::SqliteException(e.Message);
        }
        return table;
    }

    public void ExecuteNonQuery(string sql)
    {
        try
        {
            using (SqliteConnection connection = Open())
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new global::SqliteException(e.Message);
        }
    }

    public void transactionStart()
    {
        try
        {
            transactionConnection = Open();
            transaction = transactionConnection.BeginTransaction();
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new global::SqliteException(e.Message);
        }
    }

    // transactionStart と transactionCommit の間で使う
    public void ExecuteNonQueryEx(string sql)
    {
        try
        {
            using (SqliteCommand command = new SqliteCommand(sql, transactionConnection, transaction))
            {
                command.ExecuteNonQuery();
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new global::SqliteException(e.Message);
        }
    }

    public void transactionCommit()
    {
        try
        {
            transaction.Commit();
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new global::SqliteException(e.Message);
        }
        finally
        {
            // The shared connection is closed whether or not the commit worked, so the next
            // transactionStart begins with fresh fields.
            CloseTransaction();
        }
    }

    private void CloseTransaction()
    {
        // The transaction is disposed before the connection it belongs to.
        transaction.Dispose();
        transactionConnection.Dispose();
        transaction = null;
        transactionConnection = null;
    }

    private SqliteConnection Open()
    {
        SqliteConnection connection = new SqliteConnection(connectionString);
        connection.Open();
        // the game's SQL writes strings in double quotes, which this SQLite build refuses by default
        SQLitePCL.raw.sqlite3_db_config(connection.Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DML, 1, out _);
        return connection;
    }
}
