/*
 * Runs SQL against one MySQL connection that every instance shares through a static field. The
 * constructor creates that connection the first time any DBHelper is built, and later instances
 * reuse it. Each query or command method takes the same static lock, opens the connection if it is
 * closed, runs its SQL and closes the connection again, so it is not left open between calls.
 * Query methods return a filled DataTable, or null when anything throws. Command methods return
 * nothing and drop errors after closing.
 */
#region NameSpace
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
#endregion

namespace VS802_Update.Cls
{
    public class DBHelper
    {
        public DBHelper()
        {
            if (myConnection == null)
                myConnection = new MySqlConnection("Database=vs802_database;Data Source=localhost;User Id=root;Password=YOUR_PASSWORD;Port=3307;CharSet=utf8;");
        }
        /// <summary>
        /// The MySql and operateMySql methods take this lock.
        /// </summary>
        public static object Msql_lock = new object();
        public static MySqlConnection myConnection;

        public DataTable MySql(string Cmdsql)
        {
            // The lock is needed because the connection is static: two threads must not open, use
            // and close it at the same time.
            lock (Msql_lock)
            {
                DataTable dt = new DataTable();
                try
                {
                    if (myConnection.State == ConnectionState.Closed)
                        myConnection.Open();
                    MySqlDataAdapter dataadpa = new MySqlDataAdapter(Cmdsql, myConnection);
                    dataadpa.Fill(dt);
                
                }
                catch (Exception ex)
                {
                    myConnection.Close();
                    // Callers tell a failed query from one with no rows because a failure gives
                    // null, not an empty table; EquipmentSv and Update_historySv test for this.
                    return null;
                }
                myConnection.Close();
                return dt;
            }
        }
        public DataTable MySql(string Cmdsql, params MySqlParameter[] parameters)
        {
            lock (Msql_lock)
            {
                DataTable dt = new DataTable();
                try
                {
                    if (myConnection.State == ConnectionState.Closed)
                        myConnection.Open();
                    MySqlDataAdapter dataadpa = new MySqlDataAdapter(Cmdsql, myConnection);
                    // A null array, as in MySql(sql, (MySqlParameter[])null), runs the SQL without
                    // parameters; an empty params list adds nothing.
                    if (parameters != null)
                        dataadpa.SelectCommand.Parameters.AddRange(parameters);
                    dataadpa.Fill(dt);
                }
                catch (Exception)
                {
                    myConnection.Close();
                    return null;
                }
                myConnection.Close();
                return dt;
            }
        }
        public void operateMySql(string query)
        {
            lock (Msql_lock)
            {
                try
                {
                    if (myConnection.State == ConnectionState.Closed)
                        myConnection.Open();
                    MySqlCommand comm = myConnection.CreateCommand();
                    comm.CommandText = query;
                    comm.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    myConnection.Close();
                    // The error is not passed on after the connection closes, so the caller cannot
                    // tell whether the statement ran.
                    return;
                }
                myConnection.Close();
            }
        }
        public void operateMySql(string query, params MySqlParameter[] parameters)
        {
            lock (Msql_lock)
            {
                try
                {
                    if (myConnection.State == ConnectionState.Closed)
                        myConnection.Open();
                    MySqlCommand comm = myConnection.CreateCommand();
                    comm.CommandText = query;
                    if (parameters != null)
                        comm.Parameters.AddRange(parameters);
                    comm.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    myConnection.Close();
                    return;
                }
                myConnection.Close();
            }
        }
    }
}
