/*
 * Persists OAuth connection records in a single SQLite table and hands out one shared store object
 * through a lazily created static instance. Initialize must run first: it fixes the database file
 * path that every later call turns into a connection string, and it creates the table if it is
 * absent. Each public operation opens its own connection and transaction. It binds positional
 * parameters in the exact order of the SQL placeholders and converts between OAuthConnection
 * objects and rows, storing times as whole seconds since the Unix epoch. ConfigException carries
 * setup failures together with the requested file path.
 */
using Obnevio.EmailArchive.Models;
using Obnevio.EmailArchive.Utils;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Text;

namespace Obnevio.EmailArchive.Store
{
	/// <summary>
	/// This singleton class is for managing OAuth connections.
	/// </summary>
	public sealed class DatabaseStore
	{
		/// <summary>
		/// Path of the SQLite file; it is set only by Initialize and read by GetConnectionString,
		/// so it is null until Initialize has run.
		/// </summary>
		private string _dbfile;
		private static DatabaseStore _instance;

		/// <summary>
		/// Get the singleton instance for the DatabaseStore
		/// </summary>
		public static DatabaseStore Instance
		{
			// Creates the instance on first access and returns the same one afterwards; the
			// constructor sets no path, so callers still need Initialize.
			get
			{
				if (_instance == null)
				{
					_instance = new DatabaseStore();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Column order here defines the ordinals 0 to 13 that CreateOAuthConnectionFromReader
		/// reads after select *, so adding or reordering columns must be mirrored there. Time
		/// columns are INTEGER seconds since 1970 UTC; id is the primary key, while state and
		/// profile_id are not unique.
		/// </summary>
		private static readonly string CREATE_TABLE_OAUTH_CONNECTION = "CREATE TABLE IF NOT EXISTS 'oauth_connection' ('id' TEXT NOT NULL UNIQUE, 'auth_endpoint' TEXT, 'token_endpoint' TEXT, 'client_id' TEXT, 'client_secret' TEXT, 'scope' TEXT, 'state' TEXT, 'code_verifier' TEXT, 'access_token' TEXT, 'refresh_token' TEXT, 'exp_time' INTEGER, 'error' TEXT, 'profile_id' TEXT, 'last_modified_time' INTEGER NOT NULL, PRIMARY KEY('id'));";
		/// <summary>
		/// Placeholders are positional, so parameters must be added to the command in this column
		/// order.
		/// </summary>
		private static readonly string INSERT_OAUTH_CONNECTION = "INSERT INTO oauth_connection (id, auth_endpoint, token_endpoint, client_id, client_secret, scope, state, code_verifier, access_token, refresh_token,exp_time, error, profile_id, last_modified_time) VALUES(?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
		/// <summary>
		/// id comes last here, which is why UpdateOAuthConnection adds its id parameter after all
		/// the others.
		/// </summary>
		private static readonly string UPDATE_OAUTH_CONNECTION = "UPDATE oauth_connection SET auth_endpoint=?, token_endpoint=?, client_id=?, client_secret=?, scope=?, state=?, code_verifier=?, access_token=?, refresh_token=?,exp_time=?, error=?, profile_id=?, last_modified_time=? where id=?";
		private static readonly string DELETE_OAUTH_CONNECTION = "delete from oauth_connection where id=?";
		private static readonly string SELECT_OAUTH_CONNECTION_BY_ID = "select * from oauth_connection where id=?";
		private static readonly string SELECT_OAUTH_CONNECTION_BY_STATE = "select * from oauth_connection where state=?";
		private static readonly string SELECT_OAUTH_CONNECTION_BY_PROFILEID = "select * from oauth_connection where profile_id=?";
		private static readonly string SELECT_OAUTH_CONNECTIONS = "select * from oauth_connection";
		/// <summary>
		/// Epoch shared by both ConvertDateTime overloads; stored times are second offsets from
		/// this UTC instant.
		/// </summary>
		private readonly DateTime UnixTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Initialize the DatabaseStore by specifying a database file path.
		/// </summary>
		public void Initialize(string dbfile)
		{
			// A null or empty path selects database.db inside the service directory.
			if (string.IsNullOrEmpty(dbfile))
			{
				string dbfolder = LocalDirectoryUtil.GetServiceDirectory();
				_dbfile = Path.Combine(dbfolder, "database.db");
			}
			else
			{
				_dbfile = dbfile;
			}
			// create a new database folder if needed
			Directory.CreateDirectory(Path.GetDirectoryName(_dbfile));
			// Any failure opening the file or creating the table is rethrown as ConfigException
			// with the path argument as passed, so FilePath is null or empty when the default
			// location was used.
			try
			{
				using (SQLiteConnection sqliteConnection = new SQLiteConnection(GetConnectionString()))
				{
					sqliteConnection.Open();
					using (SQLiteTransaction hc = sqliteConnection.BeginTransaction())
					{
						using (SQLiteCommand cmd = new SQLiteCommand(sqliteConnection))
						{
							// CREATE TABLE IF NOT EXISTS lets Initialize run repeatedly against an
							// existing file without touching stored rows.
							cmd.CommandText = DatabaseStore.CREATE_TABLE_OAUTH_CONNECTION;
							cmd.ExecuteNonQuery();
						}
						hc.Commit();
					}
				}
			}
			catch (Exception ex)
			{
				throw new Store.ConfigException(ex, dbfile);
			}
		}

		/// <summary>
		/// Create a new OAuth Connection
		/// </summary>
		/// <param name="oAuthConnection"></param>
		public void CreateOAuthConnection(OAuthConnection oAuthConnection)
		{
			// Opens a fresh connection per call, and the transaction is committed in the finally
			// block, so the commit is attempted even when the insert throws. A duplicate Id
			// violates the UNIQUE primary key and makes ExecuteNonQuery throw.
			using (SQLiteConnection sqliteConnection = new SQLiteConnection(GetConnectionString()))
			{
				sqliteConnection.Open();
				using (SQLiteTransaction hc = sqliteConnection.BeginTransaction())
				{
					try
					{
						using (SQLiteCommand cmd = new SQLiteCommand(sqliteConnection))
						{
							SQLiteParameter param_id = new SQLiteParameter();
							SQLiteParameter param_auth = new SQLiteParameter();
							SQLiteParameter param_token = new SQLiteParameter();
							SQLiteParameter param_clientId = new SQLiteParameter();
							SQLiteParameter param_clientSecret = new SQLiteParameter();
							SQLiteParameter param_scope = new SQLiteParameter();
							SQLiteParameter param_state = new SQLiteParameter();
							SQLiteParameter param_codeVerifier = new SQLiteParameter();
							SQLiteParameter param_accessToken = new SQLiteParameter();
							SQLiteParameter param_refreshToken = new SQLiteParameter();
							SQLiteParameter param_expirationTime = new SQLiteParameter();
							SQLiteParameter param_error = new SQLiteParameter();
							SQLiteParameter param_profileId = new SQLiteParameter();
							SQLiteParameter param_lastModifiedTime = new SQLiteParameter();
							cmd.CommandText = INSERT_OAUTH_CONNECTION;
							// Parameters are added in INSERT column order; values are assigned
							// afterwards, which works because they are bound only when
							// ExecuteNonQuery runs.
							cmd.Parameters.Add(param_id);
							cmd.Parameters.Add(param_auth);
							cmd.Parameters.Add(param_token);
							cmd.Parameters.Add(param_clientId);
							cmd.Parameters.Add(param_clientSecret);
							cmd.Parameters.Add(param_scope);
							cmd.Parameters.Add(param_state);
							cmd.Parameters.Add(param_codeVerifier);
							cmd.Parameters.Add(param_accessToken);
							cmd.Parameters.Add(param_refreshToken);
							cmd.Parameters.Add(param_expirationTime);
							cmd.Parameters.Add(param_error);
							cmd.Parameters.Add(param_profileId);
							cmd.Parameters.Add(param_lastModifiedTime);

							param_id.Value = oAuthConnection.Id;
							param_auth.Value = oAuthConnection.AuthorizationEndpoint;
							param_token.Value = oAuthConnection.TokenEndpoint;
							param_clientId.Value = oAuthConnection.ClientId;
							param_clientSecret.Value = oAuthConnection.RawClientSecret;
							param_scope.Value = oAuthConnection.Scope;
							param_state.Value = oAuthConnection.State;
							param_codeVerifier.Value = oAuthConnection.CodeVerifier;
							param_accessToken.Value = oAuthConnection.AccessToken;
							param_refreshToken.Value = oAuthConnection.RefreshToken;
							// A missing expiration is stored as NULL; otherwise it becomes epoch
							// seconds, so 1970-01-01 00:01:40 UTC gives 100.
							param_expirationTime.Value = oAuthConnection.ExpirationTime.HasValue ? (int?)ConvertDateTime(oAuthConnection.ExpirationTime.Value) : null;
							param_error.Value = oAuthConnection.Error;
							param_profileId.Value = oAuthConnection.ProfileId;
							// The schema makes last_modified_time NOT NULL, so it is always
							// converted; dates at or before the epoch store 0.
							param_lastModifiedTime.Value = ConvertDateTime(oAuthConnection.LastModifiedTime);
							cmd.ExecuteNonQuery();
						}
					}
					finally
					{
						hc.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Update an OAuth Connection
		/// </summary>
		/// <param name="oAuthConnection"></param>
		public void UpdateOAuthConnection(OAuthConnection oAuthConnection)
		{
			// Rewrites every column of the row whose id matches; if no row has that id, zero rows
			// change and no error is raised.
			using (SQLiteConnection sqliteConnection = new SQLiteConnection(GetConnectionString()))
			{
				sqliteConnection.Open();
				using (SQLiteTransaction hc = sqliteConnection.BeginTransaction())
				{
					try
					{
						using (SQLiteCommand cmd = new SQLiteCommand(sqliteConnection))
						{
							SQLiteParameter param_id = new SQLiteParameter();
							SQLiteParameter param_auth = new SQLiteParameter();
							SQLiteParameter param_token = new SQLiteParameter();
							SQLiteParameter param_clientId = new SQLiteParameter();
							SQLiteParameter param_clientSecret = new SQLiteParameter();
							SQLiteParameter param_scope = new SQLiteParameter();
							SQLiteParameter param_state = new SQLiteParameter();
							SQLiteParameter param_codeVerifier = new SQLiteParameter();
							SQLiteParameter param_accessToken = new SQLiteParameter();
							SQLiteParameter param_refreshToken = new SQLiteParameter();
							SQLiteParameter param_expirationTime = new SQLiteParameter();
							SQLiteParameter param_error = new SQLiteParameter();
							SQLiteParameter param_profileId = new SQLiteParameter();
							SQLiteParameter param_lastModifiedTime = new SQLiteParameter();
							cmd.CommandText = UPDATE_OAUTH_CONNECTION;
							// The order follows the SET list, with id added last for the WHERE
							// clause; what matters is the placeholder order, not the declaration
							// order above.
							cmd.Parameters.Add(param_auth);
							cmd.Parameters.Add(param_token);
							cmd.Parameters.Add(param_clientId);
							cmd.Parameters.Add(param_clientSecret);
							cmd.Parameters.Add(param_scope);
							cmd.Parameters.Add(param_state);
							cmd.Parameters.Add(param_codeVerifier);
							cmd.Parameters.Add(param_accessToken);
							cmd.Parameters.Add(param_refreshToken);
							cmd.Parameters.Add(param_expirationTime);
							cmd.Parameters.Add(param_error);
							cmd.Parameters.Add(param_profileId);
							cmd.Parameters.Add(param_lastModifiedTime);
							cmd.Parameters.Add(param_id);

							param_id.Value = oAuthConnection.Id;
							param_auth.Value = oAuthConnection.AuthorizationEndpoint;
							param_token.Value = oAuthConnection.TokenEndpoint;
							param_clientId.Value = oAuthConnection.ClientId;
							param_clientSecret.Value = oAuthConnection.RawClientSecret;
							param_scope.Value = oAuthConnection.Scope;
							param_state.Value = oAuthConnection.State;
							param_codeVerifier.Value = oAuthConnection.CodeVerifier;
							param_accessToken.Value = oAuthConnection.AccessToken;
							param_refreshToken.Value = oAuthConnection.RefreshToken;
							param_expirationTime.Value = oAuthConnection.ExpirationTime.HasValue ? (int?)ConvertDateTime(oAuthConnection.ExpirationTime.Value) : null;
							param_error.Value = oAuthConnection.Error;
							param_profileId.Value = oAuthConnection.ProfileId;
							param_lastModifiedTime.Value = ConvertDateTime(oAuthConnection.LastModifiedTime);
							cmd.ExecuteNonQuery();
						}
					}
					finally
					{
						hc.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Get an OAuth Connection by an id.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public OAuthConnection GetOAuthConnection(string id)
		{
			// Returns the row with this id mapped to an OAuthConnection, or null when none
			// matches. The return inside the reader block still passes through the finally, so the
			// read transaction is committed before the value reaches the caller.
			using (SQLiteConnection sqliteConnection = new SQLiteConnection(GetConnectionString()))
			{
				sqliteConnection.Open();
				using (SQLiteTransaction hc = sqliteConnection.BeginTransaction())
				{
					try
					{
						using (SQLiteCommand cmd = new SQLiteCommand(sqliteConnection))
						{
							cmd.CommandText = SELECT_OAUTH_CONNECTION_BY_ID;
							SQLiteParameter param_id = new SQLiteParameter();
							cmd.Parameters.Add(param_id);
							param_id.Value = id;
							using (SQLiteDataReader reader = cmd.ExecuteReader())
							{
								// Only the first row is read; id is unique, so there is at most
								// one.
								if (reader.Read())
								{
									return CreateOAuthConnectionFromReader(reader);
								}
							}
						}
					}
					finally
					{
						hc.Commit();
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Get an OAuth Connection by state.
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		public OAuthConnection GetOAuthConnectionByState(string state)
		{
			using (SQLiteConnection sqliteConnection = new SQLiteConnection(GetConnectionString()))
			{
				sqliteConnection.Open();
				using (SQLiteTransaction hc = sqliteConnection.BeginTransaction())
				{
					try
					{
						using (SQLiteCommand cmd = new SQLiteCommand(sqliteConnection))
						{
							cmd.CommandText = SELECT_OAUTH_CONNECTION_BY_STATE;
							SQLiteParameter param_state = new SQLiteParameter();
							cmd.Parameters.Add(param_state);
							param_state.Value = state;
							using (SQLiteDataReader reader = cmd.ExecuteReader())
							{
								// state is not unique in the schema, so when several rows share
								// it, only the first row SQLite returns is mapped.
								if (reader.Read())
								{
									return CreateOAuthConnectionFromReader(reader);
								}
							}
						}
					}
					finally
					{
						hc.Commit();
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Get an OAuth Connection by profile id.
		/// </summary>
		/// <param name="profileId"></param>
		/// <returns></returns>
		public OAuthConnection GetOAuthConnectionByProfileId(string profileId)
		{
			using (SQLiteConnection sqliteConnection = new SQLiteConnection(GetConnectionString()))
			{
				sqliteConnection.Open();
				using (SQLiteTransaction hc = sqliteConnection.BeginTransaction())
				{
					try
					{
						using (SQLiteCommand cmd = new SQLiteCommand(sqliteConnection))
						{
							cmd.CommandText = SELECT_OAUTH_CONNECTION_BY_PROFILEID;
							SQLiteParameter param_profileId = new SQLiteParameter();
							cmd.Parameters.Add(param_profileId);
							param_profileId.Value = profileId;
							using (SQLiteDataReader reader = cmd.ExecuteReader())
							{
								// As with state, profile_id may match several rows and only the
								// first is returned.
								if (reader.Read())
								{
									return CreateOAuthConnectionFromReader(reader);
								}
							}
						}
					}
					finally
					{
						hc.Commit();
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Get all OAuth Connections stored in this database.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<OAuthConnection> GetOAuthConnections()
		{
			// Builds the full list inside the using blocks so every row is read before the reader
			// and connection are disposed; an empty table yields an empty list, never null.
			using (SQLiteConnection sqliteConnection = new SQLiteConnection(GetConnectionString()))
			{
				sqliteConnection.Open();
				using (SQLiteTransaction hc = sqliteConnection.BeginTransaction())
				{
					try
					{
						using (SQLiteCommand cmd = new SQLiteCommand(sqliteConnection))
						{
							cmd.CommandText = SELECT_OAUTH_CONNECTIONS;
							using (SQLiteDataReader reader = cmd.ExecuteReader())
							{
								List<OAuthConnection> onlineAccounts = new List<OAuthConnection>();
								while (reader.Read())
								{
									onlineAccounts.Add(CreateOAuthConnectionFromReader(reader));
								}
								return onlineAccounts;
							}
						}
					}
					finally
					{
						hc.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Delete an OAuth Connection by finding its id.
		/// </summary>
		/// <param name="id"></param>
		public void DeleteOAuthConnection(string id)
		{
			// Every exception is swallowed, including failure to open the database, so callers get
			// no signal whether the row existed or was removed; an unknown id simply deletes
			// nothing.
			try
			{
				using (SQLiteConnection sqliteConnection = new SQLiteConnection(GetConnectionString()))
				{
					sqliteConnection.Open();
					using (SQLiteTransaction hc = sqliteConnection.BeginTransaction())
					{
						try
						{
							using (var cmd = new SQLiteCommand(sqliteConnection))
							{
								cmd.CommandText = DELETE_OAUTH_CONNECTION;
								var param_id = new SQLiteParameter();
								cmd.Parameters.Add(param_id);
								param_id.Value = id;
								cmd.ExecuteNonQuery();
							}
						}
						finally
						{
							hc.Commit();
						}
					}
				}
			}
			catch
			{
				// do nothing
			}
		}

		/// <summary>
		/// This is used to compact the database.
		/// </summary>
		public void CompactDatabase()
		{
			// VACUUM runs on a bare connection because SQLite refuses it inside a transaction; it
			// rebuilds the file to reclaim free pages, and any error is ignored.
			try
			{
				using (var cnn = new SQLiteConnection(GetConnectionString()))
				{
					cnn.Open();
					using (var cmd = cnn.CreateCommand())
					{
						cmd.CommandText = "vacuum;";
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch
			{
				// do nothing.
			}
		}

		#region helpers

		/// <summary>
		/// Builds the connection string from _dbfile on each call, so it depends on Initialize
		/// having set the path; Version 3 selects the SQLite 3 format, and the cache size and
		/// default timeout are passed through as given.
		/// </summary>
		private string GetConnectionString()
		{
			var scsb = new SQLiteConnectionStringBuilder
			{
				DataSource = _dbfile, Version = 3, CacheSize = 4000, DefaultTimeout = 60000
			};
			return scsb.ToString();
		}

		/// <summary>
		/// Maps the current reader row by column ordinal, so it relies on select * returning
		/// columns in CREATE TABLE order. id and last_modified_time are read directly because the
		/// schema makes them NOT NULL. The other text columns may be NULL and come back as null,
		/// and a NULL exp_time gives a null ExpirationTime.
		/// </summary>
		private OAuthConnection CreateOAuthConnectionFromReader(SQLiteDataReader reader)
		{
			string id = reader.GetString(0);
			var authEndpoint = GetNullableString(reader, 1);
			var tokenEndpoint = GetNullableString(reader, 2);
			var clientId = GetNullableString(reader, 3);
			var clientSecret = GetNullableString(reader, 4);
			var scope = GetNullableString(reader, 5);
			var state = GetNullableString(reader, 6);
			var codeVerifier = GetNullableString(reader, 7);
			var accessToken = GetNullableString(reader, 8);
			var refreshToken = GetNullableString(reader, 9);
			DateTime? exp_time = reader.IsDBNull(10) ? null : (DateTime?)ConvertDateTime(reader.GetInt32(10));
			var error = GetNullableString(reader, 11);
			var profileId = GetNullableString(reader, 12);
			var lastModifiedtime = ConvertDateTime(reader.GetInt32(13));
			return new OAuthConnection(id, authEndpoint, tokenEndpoint, clientId, clientSecret, scope, state, codeVerifier, accessToken, refreshToken, exp_time, error, profileId, lastModifiedtime);
		}

		/// <summary>
		/// Turns a database NULL into a C# null; non-null values are read as strings.
		/// </summary>
		private string GetNullableString(SQLiteDataReader reader, int index)
		{
			if (!reader.IsDBNull(index))
			{
				return reader.GetString(index);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Converts to whole seconds after the epoch, truncating fractions, so 1970-01-01
		/// 00:01:40.7 UTC gives 100. Any instant at or before the epoch gives 0. If the truncated
		/// value does not fit in an int and the cast comes out negative, int.MaxValue is returned
		/// instead, so such dates are stored as int.MaxValue rather than a negative number.
		/// </summary>
		private int ConvertDateTime(DateTime dt)
		{
			if (dt > UnixTime)
			{
				int seconds = (int)dt.Subtract(UnixTime).TotalSeconds;
				if (seconds >= 0)
				{
					return seconds;
				}
				else
				{
					return int.MaxValue;
				}
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Inverse of the other overload: it adds the stored seconds to the UTC epoch, so 100
		/// becomes 1970-01-01 00:01:40 UTC. A stored 0 maps back to the epoch itself, including
		/// values that were written as 0 because they fell at or before it.
		/// </summary>
		private DateTime ConvertDateTime(int dt)
		{
			return UnixTime.AddSeconds(dt);
		}

		#endregion helpers
	}

	/// <summary>
	/// Exception for database setup failures; it copies the message and stack trace of the
	/// exception it wraps and records the file path involved.
	/// </summary>
	public class ConfigException : Exception
	{
		private string _message;
		private string _stacktrace;

		public string FilePath
		{
			get; private set;
		}

		/// <summary>
		/// Returns the copied text instead of the base message, which neither constructor passes to
		/// the base class.
		/// </summary>
		public override string Message
		{
			get
			{
				return _message;
			}
		}

		public override string StackTrace
		{
			get
			{
				return _stacktrace;
			}
		}

		/// <summary>
		/// Used for a plain message with no source exception: the stack trace reads as an empty
		/// string and FilePath stays null.
		/// </summary>
		public ConfigException(string msg)
		{
			_message = msg;
			_stacktrace = "";
		}

		/// <summary>
		/// Copies the wrapped exception's message and stack trace as strings at construction; the
		/// wrapped exception itself is not stored, so InnerException remains null.
		/// </summary>
		public ConfigException(Exception ex, string filePath)
		{
			_message = ex.Message;
			_stacktrace = ex.StackTrace;
			FilePath = filePath;
		}
	}
}
