/*
 * Wraps a single MySQL connection. The setters collect server, database, user and password.
 * Connect builds the connection string once and opens it on a worker thread, waiting up to seven
 * seconds. The query helpers then run SQL text on that connection. They reuse one command field
 * that is replaced on each call, and they need Connect to have created the connection first.
 */
using System;
using System.Threading;
using MySql.Data.MySqlClient;

namespace was.network.database.sql
{
	public class SQLTools
	{
		#region Init Methonds and Vars

		private MySqlConnection _conSQL;
		private MySqlCommand _command;

		private string	m_server;
		private string	m_database;
		private string	m_user;
		private string	m_password;

		private Thread _connectThread;

		public MySqlConnection	SQLConnection {get{return(_conSQL);}}
		public string Server      {set{m_server   = value;}}
		public string Database    {set{m_database = value;}}
		public string User        {set{m_user     = value;}}
		public string Password    {set{m_password = value;}}

		public bool	IsConnected
		{
			get 
			{
				if (_conSQL == null)	return(false);
				if (_conSQL.State == System.Data.ConnectionState.Open)	return(true);
				else return(false);
			}
		}


		public SQLTools()
		{}

		public bool	Connect()
		{
			// A null or empty server, database or user makes Connect return false before any
			// connection is built; the password is not checked.
			if (m_server == null || m_database == null || m_server == null || m_user == null)		return(false);
		    if (m_server == ""   || m_database == ""   || m_server == ""   || m_user == "")   	return(false);
		    
		    // The string is built only on the first call, so later setter changes do not affect an
		    // existing connection.
		    if (_conSQL == null)
			{
			    string strConn = "Network Address="+m_server+";" + 
					       	     "Initial Catalog='"+m_database+"';" +
					      	     "Persist Security Info=False;" +
					      	     "Username='"+m_user+"';" +
					      	     "Password='" + m_password + "';Connect Timeout=10;" ;

				_conSQL = new MySqlConnection(strConn);    

				Console.WriteLine("TIMEOUT:"+_conSQL.ConnectionTimeout);
			}

			_connectThread = new Thread(_connectThreadHandler);
		    _connectThread.Start();
		    // The open keeps its 10-second timeout, so after a 7-second wait it may still be
		    // running when the state is checked.
		    _connectThread.Join(7000);
			

		    // Only a connection that is open after the wait counts as success; one still
		    // connecting or refused is a failure.
		    if (_conSQL.State != System.Data.ConnectionState.Open)
		    {
		    	return(false);
		    }
			return(true);
		}
			
		private void _connectThreadHandler()
		{
			try
			{
				// A failed Open is written out and leaves the connection closed, so Connect
				// returns false.
				_conSQL.Open();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}


		/// <summary>
		/// Any exception from Close is discarded, including when Connect never created a
		/// connection.
		/// </summary>
		public void	Disconnect()
		{
			try
			{
				_conSQL.Close();
			}
			catch (Exception)
			{
			} 
			
		}

		/// <summary>
		/// Unlike Connect, this opens on the calling thread and lets Open's exceptions reach the
		/// caller.
		/// </summary>
		public void	Reconnect()
		{
			_conSQL.Close();
			_conSQL.Open();
		}

		#endregion
		
		/// <summary>
		/// Returns null when execution throws, so callers must check the result.
		/// </summary>
		public MySqlDataReader	GetMySQLQueryReader(string sql_query)
		{
		    MySqlDataReader reader = null;
			
		    _command = _conSQL.CreateCommand();
			_command.CommandText = sql_query;
			
			try
			{
		   		reader = _command.ExecuteReader();   
			}
			catch (Exception ex)
			{
			 	Console.WriteLine("Error performing DWHSQL.GetSQLQueryReader..." + ex.ToString());
			}
			
			return(reader);
		}
		
		
		/// <summary>
		/// Returns the affected row count, or -1 when execution throws, so a failure is distinct
		/// from zero rows.
		/// </summary>
		public int		PerformMySqlExecuteNonQuery(string command)
		{
			_command = _conSQL.CreateCommand();
			_command.CommandText = command;
			
			int rowsAffected = 0;
			
			try
			{
				rowsAffected = _command.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				return(-1);
			}
				
			return(rowsAffected);
		}
		
	}
}
