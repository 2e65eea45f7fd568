/*
 * Runs SQL Server stored procedures through ADO.NET and returns nothing, a DataTable, an open
 * reader, an int or a string. Each method opens its own SqlConnection from the given string and
 * sets the command type to StoredProcedure. It closes that connection before returning, or in the
 * catch before rethrowing; GetDataReader instead leaves closing to the returned reader. The
 * Make*Param helpers build the SqlParameter objects that the params overloads add to the command,
 * with null input values first turned into DBNull. No state is kept between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace MyORM
{
    public class SqlHelper
    {
        /// <summary>
        /// Runs a stored procedure and discards its result; any failure, including a bad connection
        /// string, closes the connection and reaches the caller.
        /// </summary>
        public static void  RunDemand(string ConnString,string strStoredProcedure,params SqlParameter[] commandParameters)
		{
			//执行sql语句但不返回执行结果记录	
			SqlConnection conn=null;
			try
			{
				bool Conn_Open=false;
				conn = new SqlConnection(ConnString);
				SqlCommand cmd = new SqlCommand(strStoredProcedure, conn);
				cmd.CommandType = CommandType.StoredProcedure;
				// A null entry is skipped. A null Value on an Input or InputOutput parameter
				// becomes DBNull.Value, so it is sent as SQL NULL rather than left out of the
				// call. The caller's own objects are added, so they are changed here and stay in
				// this command's collection; after the call, Output values can be read from those
				// same objects.
				foreach (SqlParameter parm in commandParameters)
				{							
					if (parm != null)
					{
						if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && (parm.Value == null))
						{
							parm.Value = DBNull.Value;
						}
						cmd.Parameters.Add(parm);
					}
				}
				// A new SqlConnection starts Closed, so this branch always opens it and sets
				// Conn_Open, and the flag tells the method to close it again.
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}	
				cmd.ExecuteNonQuery();
				// The close is skipped when an exception is thrown; the catch then closes the
				// connection instead.
				if(Conn_Open==true)
				{
					conn.Close();
				}				
			}
			catch(Exception)
			{if(conn!=null) conn.Close(); throw;}
		}	
		/// <summary>
		/// Same steps as the overload above, but the procedure is called with no parameters.
		/// </summary>
		public static void  RunDemand(string ConnString,string strStoredProcedure)
		{
			//执行sql语句但不返回执行结果记录	
			SqlConnection conn=null;
			try
			{
				bool Conn_Open=false;
				conn = new SqlConnection(ConnString);
				SqlCommand cmd = new SqlCommand(strStoredProcedure, conn);
				cmd.CommandType = CommandType.StoredProcedure;
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}	
				cmd.ExecuteNonQuery();
				if(Conn_Open==true)
				{
					conn.Close();
				}				
			}
			catch(Exception)
			{if(conn!=null) conn.Close(); throw;}
		}

		/// <summary>
		/// Returns rows from StartIndex for up to PageSize rows; an error reaches the caller. A
		/// negative StartIndex or PageSize makes Fill throw as well.
		/// </summary>
		public static DataTable GetTable(string ConnString,int StartIndex,int PageSize,string strStoredProcedure,params SqlParameter[] commandParameters)
		{
			//返回特定范围的数据
			//StartIndex为起始记录索引，PageSize为返回数据集的长度
			//用法：GetTable(数据库连接字符串, 起始记录索引, 页面大小, 存储过程名称, 存储过程参数列表["参数不足时，补DbNull.Value"])
			SqlConnection conn=null;
			try
			{
				//The DataTable to be returned
				bool Conn_Open=false;
				DataTable table;
				DataSet objDataSet;
				conn = new SqlConnection(ConnString);
				// The adapter's SelectCommand holds the procedure name and the parameters added
				// below, and Fill runs it on the connection opened here.
				SqlDataAdapter adapter = new SqlDataAdapter(strStoredProcedure, conn);				
				adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
				foreach (SqlParameter parm in commandParameters)
				{
							
					if (parm != null)
					{
						if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && (parm.Value == null))
						{
							parm.Value = DBNull.Value;
						}
						
						adapter.SelectCommand.Parameters.Add(parm);
					}
				}				
				objDataSet= new DataSet();
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}				
				// Fill skips the first StartIndex rows of the first result set and keeps up to
				// PageSize. For StartIndex 20 and PageSize 10 it keeps rows 20 to 29 counted from
				// zero, or fewer near the end. A PageSize of 0 keeps every row from StartIndex on.
				// Skipped rows are still read from the server.
				adapter.Fill(objDataSet,StartIndex,PageSize,"MyTable");
				// A result set with no rows still gives a table with its columns and zero rows.
				table=objDataSet.Tables["MyTable"];
				if(Conn_Open==true)
				{
					conn.Close();
				}		
				// Return the datatable
				return table;
			}
			catch(Exception)
			{
				if(conn!=null) conn.Close();
				throw;
			}
		}
		/// <summary>
		/// Paging overload for procedures called without parameters; the range rules match the
		/// overload above.
		/// </summary>
		public static DataTable GetTable(string ConnString,int StartIndex,int PageSize,string strStoredProcedure)
		{
			//返回满足条件的数据集，并进行分页处理
			//StartIndex为起始记录索引，PageSize为页面大小
			SqlConnection conn=null;
			try
			{
				//The DataTable to be returned
				bool Conn_Open=false;
				DataTable table;
				DataSet objDataSet;
				conn = new SqlConnection(ConnString);
				SqlDataAdapter adapter = new SqlDataAdapter(strStoredProcedure, conn);								
				adapter.SelectCommand.CommandType = CommandType.StoredProcedure;				
				objDataSet= new DataSet();
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}				
				adapter.Fill(objDataSet,StartIndex,PageSize,"MyTable");
				table=objDataSet.Tables["MyTable"];
				if(Conn_Open==true)
				{
					conn.Close();
				}		
				// Return the datatable
				return table;
			}
			catch(Exception)
			{
				if(conn!=null) conn.Close();
				throw;
			}
		}
		
		/// <summary>
		/// Returns all rows of the first result set as "MyTable"; an error reaches the caller.
		/// </summary>
		public static DataTable GetTable(string ConnString,string strStoredProcedure,params SqlParameter[] commandParameters)
		{
			//返回满足条件的数据集
			SqlConnection conn=null;
			try
			{
				//The DataTable to be returned
				bool Conn_Open=false;
				DataTable table;
				DataSet objDataSet;
				conn = new SqlConnection(ConnString);
				SqlDataAdapter adapter = new SqlDataAdapter(strStoredProcedure, conn);				
				adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
				foreach (SqlParameter parm in commandParameters)
				{
							
					if (parm != null)
					{
						if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && (parm.Value == null))
						{
							parm.Value = DBNull.Value;
						}
						
						adapter.SelectCommand.Parameters.Add(parm);
					}
				}				
				objDataSet= new DataSet();
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}				
				// Without a range, Fill reads every row of the first result set into "MyTable".
				adapter.Fill(objDataSet,"MyTable");
				table=objDataSet.Tables["MyTable"];
				if(Conn_Open==true)
				{
					conn.Close();
				}		
				// Return the datatable
				return table;
			}
			catch(Exception)
			{
				if(conn!=null) conn.Close();
				throw;
			}
		}
		/// <summary>
		/// Parameterless form of the full read above.
		/// </summary>
		public static DataTable GetTable(string ConnString,string strStoredProcedure)
		{
			//返回满足条件的数据集
			SqlConnection conn=null;
			try
			{
				//The DataTable to be returned
				bool Conn_Open=false;
				DataTable table;
				DataSet objDataSet;
				conn = new SqlConnection(ConnString);
				SqlDataAdapter adapter = new SqlDataAdapter(strStoredProcedure, conn);
								
				adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
				
				objDataSet= new DataSet();
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}				
				adapter.Fill(objDataSet,"MyTable");
				table=objDataSet.Tables["MyTable"];
				if(Conn_Open==true)
				{
					conn.Close();
				}		
				// Return the datatable
				return table;
			}
			catch(Exception)
			{
				if(conn!=null) conn.Close();
				throw;
			}
		}
		public static SqlDataReader  GetDataReader(string ConnString,string strStoredProcedure)
		{
			//返回满足条件的sqldatareader
			bool Conn_Open=false;
			SqlDataReader dr=null;
			SqlConnection conn;
			// The connection is opened outside the try, so a failed Open reaches the caller
			// directly and there is nothing to close.
			conn = new SqlConnection(ConnString);
			SqlCommand cmd = new SqlCommand(strStoredProcedure, conn);
			cmd.CommandType = CommandType.StoredProcedure;
			if(conn.State!=ConnectionState.Open)
			{
				conn.Open();
				Conn_Open=true;
			}
			try
			{
				// With CloseConnection, closing or disposing the returned reader also closes the
				// connection. The caller must therefore close the reader, and the connection stays
				// open while the reader is consumed.
				dr = Conn_Open ? cmd.ExecuteReader(CommandBehavior.CloseConnection) : cmd.ExecuteReader();
			}
			catch
			{
				if(Conn_Open==true) conn.Close();
				throw;
			}
			return dr;
		}

		/// <summary>
		/// ExecuteScalar takes the first column of the first row and ignores any other columns,
		/// rows or result sets.
		/// </summary>
		public static int RunDemandReturnInt(string ConnString,string strStoredProcedure)
		{
			SqlConnection conn=null;
			try
			{
				bool Conn_Open=false;
				int result=0;
				conn = new SqlConnection(ConnString);
				SqlCommand cmd = new SqlCommand(strStoredProcedure, conn);
				cmd.CommandType = CommandType.StoredProcedure;
				
				object Tempobj;
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}
				Tempobj=cmd.ExecuteScalar();
				// A procedure that returns no rows gives null, and a NULL first column gives
				// DBNull; both leave the result at 0. A value that does not fit in Int32 throws,
				// and that error reaches the caller as any other does.
				if(Tempobj!=null&&Tempobj!=DBNull.Value)
				{result=Convert.ToInt32(Tempobj);}
				if(Conn_Open==true)
				{
					conn.Close();
				}				
				return result;
			}
			catch(Exception)
			{if(conn!=null) conn.Close(); throw;}
		}	
		
		/// <summary>
		/// Same scalar read as the overload above, after adding the parameters under the
		/// null-to-DBNull rule.
		/// </summary>
		public static int RunDemandReturnInt(string ConnString,string strStoredProcedure,params SqlParameter[] commandParameters)
		{
			SqlConnection conn=null;
			try
			{
				bool Conn_Open=false;
				int result=0;
				conn = new SqlConnection(ConnString);
				SqlCommand cmd = new SqlCommand(strStoredProcedure, conn);
				cmd.CommandType = CommandType.StoredProcedure;
				foreach (SqlParameter parm in commandParameters)
				{							
					if (parm != null)
					{
						if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && (parm.Value == null))
						{
							parm.Value = DBNull.Value;
						}
						cmd.Parameters.Add(parm);
					}
				}
				object Tempobj;
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}
				Tempobj=cmd.ExecuteScalar();
				// Convert.ToInt32 rounds a non-integer number half to even, so 2.5 gives 2 and 3.5
				// gives 4, and it parses a numeric string such as "42".
				if(Tempobj!=null&&Tempobj!=DBNull.Value)
				{result=Convert.ToInt32(Tempobj);}
				if(Conn_Open==true)
				{
					conn.Close();
				}				
				return result;
			}
			catch(Exception)
			{if(conn!=null) conn.Close(); throw;}
		}	
		/// <summary>
		/// Returns the first column of the first row as text through ToString. Number and date
		/// formatting follows the current culture, so a decimal 3.50 may come back as "3.50" or
		/// "3,50".
		/// </summary>
		public static string RunDemandReturnString(string ConnString,string strStoredProcedure,params SqlParameter[] commandParameters)
		{
			SqlConnection conn=null;
			try
			{
				bool Conn_Open=false;
				string result="";
				conn = new SqlConnection(ConnString);
				SqlCommand cmd = new SqlCommand(strStoredProcedure, conn);
				cmd.CommandType = CommandType.StoredProcedure;
				foreach (SqlParameter parm in commandParameters)
				{							
					if (parm != null)
					{
						if ((parm.Direction == ParameterDirection.InputOutput || parm.Direction == ParameterDirection.Input) && (parm.Value == null))
						{
							parm.Value = DBNull.Value;
						}
						cmd.Parameters.Add(parm);
					}
				}
				object Tempobj;
				if(conn.State!=ConnectionState.Open)
				{
					conn.Open();
					Conn_Open=true;
				}
				Tempobj=cmd.ExecuteScalar();
				// No rows or a NULL value leave the empty string; an error reaches the caller.
				if(Tempobj!=null&&Tempobj!=DBNull.Value)
				{result=Tempobj.ToString();}
				if(Conn_Open==true)
				{
					conn.Close();
				}				
				return result;
			}
			catch(Exception)
			{if(conn!=null) conn.Close(); throw;}
		}
		public static SqlParameter MakeInParam(string ParamName, object Value)
		{
		// Value is typed object, so the (string, object) constructor is chosen even when a literal
		// 0 is passed. The SQL type is inferred from the value's runtime type, and a null Value
		// stays null until the execute methods turn it into DBNull.
		return new SqlParameter(ParamName, Value);

		}
		public static SqlParameter MakeInParam(string ParamName, SqlDbType DbType, int Size, object Value) 
		{
			// Fixes the SQL type and size instead of inferring them from the value.
			return MakeParam(ParamName, DbType, Size, ParameterDirection.Input, Value);
		}

		public static SqlParameter MakeOutParam(string ParamName, SqlDbType DbType, int Size) 
		{
			// The Output parameter gets no value. For variable-length types such as nvarchar, Size
			// limits how much of the returned value is kept.
			return MakeParam(ParamName, DbType, Size, ParameterDirection.Output, null);
		}


		public static SqlParameter MakeParam(string ParamName, SqlDbType DbType, Int32 Size, ParameterDirection Direction, object Value)
		{
			SqlParameter param;
			// A Size of 0 or less uses the constructor without a size, which leaves the size to be
			// worked out from the type or the value.
			if(Size > 0)
			param = new SqlParameter(ParamName, DbType, Size);
			else
			param = new SqlParameter(ParamName, DbType);

			param.Direction = Direction; 
			// Value is set for every non-Output direction, even when it is null, and for Output
			// only when it is non-null. A null Input value is later replaced by DBNull in the
			// execute methods, while an Output parameter is left without a value.
			if (Direction != ParameterDirection.Output || Value != null) 
			param.Value = Value;
			return param;
	}
    }
}	
