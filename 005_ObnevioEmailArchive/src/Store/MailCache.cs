/*
 * Keeps email messages in a local SQLite file so they can be retried later. Each message is one
 * row in a single eml_cache table, keyed by its UniqueId, with account ids joined by ';' and the
 * time stored as whole Unix seconds. The save methods insert rows. LoadMessages reads the oldest
 * due rows and deletes them in one transaction, then puts them on the caller's queue.
 * ProcessPartialMessage stores one piece of a split message, counts the stored pieces against the
 * expected total, and reassembles them once all are present. Every method opens its own connection
 * from the stored path, so the instance holds no open database state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using Obnevio.EmailArchive.Email;
using Obnevio.EmailArchive.Utils;
using Obnevio.EmailArchive.Workers;

namespace Obnevio.EmailArchive.Store
{
    public sealed class MailCache
    {
        #region DB statements
        /// <summary>
        /// create table of cache eml
        /// type 3 is a partial message
        /// </summary>
        private static readonly string CREATE_TABLE_EML_CACHE = "CREATE TABLE IF NOT EXISTS 'eml_cache' ('id' TEXT NOT NULL UNIQUE, 'type' INTEGER NOT NULL, 'message' BLOB NOT NULL, 'account_id' TEXT NOT NULL, 'created' INTEGER NOT NULL, 'message_id' TEXT, 'piece_number' INTEGER, 'total_pieces' INTEGER, PRIMARY KEY('id'));";
        /// <summary>
        /// insert a whole message
        /// </summary>
        private static readonly string INSERT_EML_CACHE = "INSERT INTO eml_cache (id, type, message, account_id, created) VALUES(?,?,?,?,?)";
        /// <summary>
        /// Parameters bind in order: type, created cutoff, row limit. Rows come back oldest first.
        /// Passing -1 as the limit lets SQLite return every matching row.
        /// </summary>
        private static readonly string SELECT_EML_CACHE_LIMIT = "select id, type, message, account_id, created from eml_cache where type=? and created <= ? order by created asc limit ?";
        private static readonly string DELETE_EML_CACHE = "delete from eml_cache where id=?";

        /// <summary>
        /// This is the whole-message insert plus the three partial columns. Rows written by
        /// INSERT_EML_CACHE leave those columns NULL.
        /// </summary>
        private static readonly string INSERT_EML_CACHE_PARTIAL = "INSERT INTO eml_cache (id, type, message, account_id, created, message_id, piece_number, total_pieces) VALUES(?,?,?,?,?,?,?,?)";
        /// <summary>
        /// Returns the same five columns as SELECT_EML_CACHE_LIMIT, so the reader indices used for
        /// loading apply here too. Ordering by piece_number hands the pieces to reassembly in
        /// sequence.
        /// </summary>
        private static readonly string SELECT_EML_CACHE_PARTIAL = "select id, type, message, account_id, created from eml_cache where type=? and message_id=? order by piece_number asc";
        /// <summary>
        /// Any stored piece that recorded a total is enough, because only the first such row is
        /// read.
        /// </summary>
        private static readonly string SELECT_EML_CACHE_PARTIAL_TOTAL = "select total_pieces from eml_cache where type=? and message_id=? and total_pieces IS NOT NULL limit 1";
        private static readonly string SELECT_EML_CACHE_PARTIAL_COUNT = "select count(*) from eml_cache where type=? and message_id=?";
        #endregion

        /// <summary>
        /// Database file path.
        /// </summary>
        private readonly string _dbfile;

        /// <summary>
        /// Used for timestamp conversion.
        /// </summary>
        private readonly DateTime UnixTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Create a email cache.
        /// Exception - ConfigException
        /// </summary>
        /// <param name="dbfile"></param>
        public MailCache(string dbfile)
        {
            // A null or empty argument falls back to cache.db in the service directory.
            _dbfile = string.IsNullOrEmpty(dbfile) ? Path.Combine(LocalDirectoryUtil.GetServiceDirectory(), "cache.db") : dbfile;

            // Make sure the db file is available
            string dbDirectory = Path.GetDirectoryName(_dbfile);
            // GetDirectoryName gives an empty string for a bare file name, which then resolves
            // against the current directory. CreateDirectory does nothing if the directory already
            // exists.
            if (!string.IsNullOrEmpty(dbDirectory))
            {
                Directory.CreateDirectory(dbDirectory);
            }

            // init db
            try
            {
                // The table is created here, so every later method can assume it exists. Any
                // failure on the way, such as an unopenable path, surfaces as ConfigException.
                using (var conn = new SQLiteConnection(GetConnectionString()))
                {
                    conn.Open();

                    // create table to cache eml
                    using (var tran = conn.BeginTransaction())
                    {
                        using (var cmd = new SQLiteCommand(conn))
                        {
                            cmd.CommandText = CREATE_TABLE_EML_CACHE;
                            cmd.ExecuteNonQuery();
                        }

                        // commit changes in cache
                        tran.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                // This wraps the raw constructor argument, which may be null, not the resolved
                // _dbfile.
                throw new ConfigException(exception, dbfile);
            }
        }

        #region save message

        /// <summary>
        /// Save a message to cache for retry singlely.
        /// Return false if it fails.
        /// </summary>
        /// <param name="message">LfMail message</param>
        public bool SaveMessage(LfMailMessageWrapper message, CacheEmlType type)
        {
            // A null message counts as saved, because nothing needs storing.
            if (message == null)
            {
                return true;
            }

            // Every exception becomes false, including a UNIQUE violation when a row with the same
            // UniqueId is already cached.
            try
            {
                InternalSaveMessage(message, type);
                return true;
            }
            catch
            {
                return false;
            }
        }


        private void InternalSaveMessage(LfMailMessageWrapper message, CacheEmlType type)
        {
            using (var conn = new SQLiteConnection(GetConnectionString()))
            {
                conn.Open();

                using (var tran = conn.BeginTransaction())
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        // Parameters are positional, so the order they are added must match the
                        // column order in INSERT_EML_CACHE.
                        cmd.CommandText = INSERT_EML_CACHE;

                        SQLiteParameter paramId = new SQLiteParameter();
                        SQLiteParameter paramType = new SQLiteParameter();
                        SQLiteParameter paramMessage = new SQLiteParameter();
                        SQLiteParameter paramAccountId = new SQLiteParameter();
                        SQLiteParameter paramCreated = new SQLiteParameter();

                        cmd.Parameters.Add(paramId);
                        cmd.Parameters.Add(paramType);
                        cmd.Parameters.Add(paramMessage);
                        cmd.Parameters.Add(paramAccountId);
                        cmd.Parameters.Add(paramCreated);

                        paramType.Value = (int)type;
                        paramId.Value = message.UniqueId;
                        paramMessage.Value = message.RawData;
                        paramAccountId.Value = ConvertAccountId(message.AccountIds);
                        paramCreated.Value = ConvertDateTime(message.TimeStamp);

                        cmd.ExecuteNonQuery();
                    }

                    // commit changes in cache
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Save a message to cache for retry batch.
        /// If saving fails, the messages are returned to the source queue.
        /// </summary>
        /// <param name="messages">LfMail messages</param>
        public void SaveMessages(IConcurrentQueue<LfMailMessageWrapper> messages, CacheEmlType type)
        {
            if (messages.IsEmpty)
            {
                return;
            }

            // Drains the queue completely before writing. Items enqueued by other threads after
            // the drain stay in the queue for a later call.
            List<LfMailMessageWrapper> ms = new List<LfMailMessageWrapper>();
            LfMailMessageWrapper tempMessage;
            while (messages.Dequeue(out tempMessage))
            {
                ms.Add(tempMessage);
            }

            // The inserts share one transaction, so if any row fails, none are committed. That is
            // why the whole drained list is put back rather than only the failed message.
            try
            {
                // In this method, we need to handle the failure or exception by ourself.
                InternalSaveMessages(ms, type);
            }
            catch (Exception)
            {
                // enqueue
                foreach (LfMailMessageWrapper m in ms)
                {
                    messages.Enqueue(m, true);
                }
            }
        }

        /// <summary>
        /// One command and its parameter objects are reused for every row, with only the values
        /// changed per iteration. The type is the same for the batch, so it is set once. A
        /// duplicate id anywhere in the list aborts the whole batch.
        /// </summary>
        private void InternalSaveMessages(List<LfMailMessageWrapper> messages, CacheEmlType type)
        {
            if (messages.Count == 0)
            {
                return;
            }

            using (var conn = new SQLiteConnection(GetConnectionString()))
            {
                conn.Open();

                using (var tran = conn.BeginTransaction())
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        cmd.CommandText = INSERT_EML_CACHE;

                        SQLiteParameter paramId = new SQLiteParameter();
                        SQLiteParameter paramType = new SQLiteParameter();
                        SQLiteParameter paramMessage = new SQLiteParameter();
                        SQLiteParameter paramAccountId = new SQLiteParameter();
                        SQLiteParameter paramCreated = new SQLiteParameter();

                        cmd.Parameters.Add(paramId);
                        cmd.Parameters.Add(paramType);
                        cmd.Parameters.Add(paramMessage);
                        cmd.Parameters.Add(paramAccountId);
                        cmd.Parameters.Add(paramCreated);

                        paramType.Value = (int)type;

                        foreach (LfMailMessageWrapper message in messages)
                        {
                            paramId.Value = message.UniqueId;
                            paramMessage.Value = message.RawData;
                            paramAccountId.Value = ConvertAccountId(message.AccountIds);
                            paramCreated.Value = ConvertDateTime(message.TimeStamp);

                            cmd.ExecuteNonQuery();
                        }
                    }

                    // commit changes in cache
                    tran.Commit();
                }
            }
        }
        #endregion save message


        #region load message
        /// <summary>
        /// Load messages from cache.
        /// Returns the number of messages restored from cache.
        /// </summary>
        /// <param name="timeStamp">The current time stamp in utc time to see which message should be send to upload now.</param>
        /// <param name="preload">
        /// If preloaded is -1, load all messages. 
        /// Otherwise, load some messages (preload) in the cache. 
        /// </param>
        /// <returns></returns>
        public int LoadMessages(IConcurrentQueue<LfMailMessageWrapper> messages, CacheEmlType type, DateTime timeStamp, int preload = -1)
        {
            // Any exception yields 0. Because the reads and deletes are still uncommitted at that
            // point, the rows stay in the cache and nothing is enqueued.
            try
            {
                return InternalLoadMessages(messages, type, timeStamp, preload);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private int InternalLoadMessages(IConcurrentQueue<LfMailMessageWrapper> messages, 
            CacheEmlType type, DateTime timeStamp, int preload = -1)
        {
            // Loaded messages are collected here first and enqueued only after the deletes are
            // committed.
            List<LfMailMessageWrapper> loadedMessages = new List<LfMailMessageWrapper>();
            using (var conn = new SQLiteConnection(GetConnectionString()))
            {
                conn.Open();

                String sql = SELECT_EML_CACHE_LIMIT;

                using (var tran = conn.BeginTransaction())
                {
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        cmd.CommandText = sql;

                        SQLiteParameter paramType = new SQLiteParameter();
                        paramType.Value = (int)type;
                        cmd.Parameters.Add(paramType);

                        SQLiteParameter paramCreated = new SQLiteParameter();
                        // Rows qualify when created is at or before this cutoff. For example, a
                        // cutoff of 1970-01-01 00:10:00 UTC becomes 600, which selects rows stored
                        // with created 600 or less.
                        paramCreated.Value = ConvertDateTime(timeStamp);
                        cmd.Parameters.Add(paramCreated);

                        SQLiteParameter paramPreload = new SQLiteParameter();
                        paramPreload.Value = preload;
                        cmd.Parameters.Add(paramPreload);

                        using (var reader = cmd.ExecuteReader())
                        {
                            // Each row is deleted on the same connection and transaction while the
                            // reader is still open. A row therefore counts as taken only once the
                            // commit succeeds.
                            using (var deleteCmd = new SQLiteCommand(conn))
                            {
                                deleteCmd.CommandText = DELETE_EML_CACHE;
                                SQLiteParameter paramId = new SQLiteParameter();
                                deleteCmd.Parameters.Add(paramId);

                                while (reader.Read())
                                {
                                    string id = reader.GetString(0);
                                    // Column 1, the type, is skipped; the message blob is column
                                    // 2.
                                    byte[] message = GetBytes(reader.GetStream(2));
                                    List<string> accountIds = ConvertAccountId(reader.GetString(3));
                                    // created was written by ConvertDateTime(DateTime) as an int,
                                    // so it is read back as Int32.
                                    int timeStampI = reader.GetInt32(4);

                                    loadedMessages.Add(LfMailMessageWrapper.CreateExisting(id, null, message, accountIds, ConvertDateTime(timeStampI)));

                                    // remove it from cache
                                    paramId.Value = id;
                                    deleteCmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // commit changes in cache
                    tran.Commit();
                }
            }

            // Reached only after the commit. If the commit throws, this list is dropped and the
            // rows remain in the cache.
            foreach (LfMailMessageWrapper message in loadedMessages)
            {
                messages.Enqueue(message, true);
            }
            return loadedMessages.Count;
        }

        #endregion

        #region partial message


        /// <summary>
        /// Stores one piece, then returns Failed if the piece could not be stored or reassembly
        /// failed, Incomplete if pieces are still missing or the total is unknown, and Success once
        /// the reassembled message is enqueued.
        /// </summary>
        public EnumPartialEmailParserResult ProcessPartialMessage(LfMailMessageWrapper partialMessage, IConcurrentQueue<LfMailMessageWrapper> messages)
        {
            using (var conn = new SQLiteConnection(GetConnectionString()))
            {
                conn.Open();

                // save this partial message to database
                bool success = false;
                // Up to five attempts with no pause between them. An error that repeats every
                // time, such as a duplicate UniqueId, uses up all five.
                for (int i = 0; !success && i < 5; i++)
                {
                    try
                    {
                        using (var tran = conn.BeginTransaction())
                        {
                            using (var cmd = new SQLiteCommand(conn))
                            {
                                cmd.CommandText = INSERT_EML_CACHE_PARTIAL;

                                SQLiteParameter paramId = new SQLiteParameter();
                                SQLiteParameter paramType = new SQLiteParameter();
                                SQLiteParameter paramMessage = new SQLiteParameter();
                                SQLiteParameter paramAccountId = new SQLiteParameter();
                                SQLiteParameter paramCreated = new SQLiteParameter();
                                SQLiteParameter paramMessageId = new SQLiteParameter();
                                SQLiteParameter paramPieceNumber = new SQLiteParameter();
                                SQLiteParameter paramTotalPieces = new SQLiteParameter();

                                cmd.Parameters.Add(paramId);
                                cmd.Parameters.Add(paramType);
                                cmd.Parameters.Add(paramMessage);
                                cmd.Parameters.Add(paramAccountId);
                                cmd.Parameters.Add(paramCreated);
                                cmd.Parameters.Add(paramMessageId);
                                cmd.Parameters.Add(paramPieceNumber);
                                cmd.Parameters.Add(paramTotalPieces);

                                paramType.Value = (int)CacheEmlType.Partial;
                                paramId.Value = partialMessage.UniqueId;
                                paramMessage.Value = partialMessage.RawData;
                                paramAccountId.Value = ConvertAccountId(partialMessage.AccountIds);
                                paramCreated.Value = ConvertDateTime(partialMessage.TimeStamp);
                                paramMessageId.Value = partialMessage.Mail.ContentType.Id;
                                paramPieceNumber.Value = partialMessage.Mail.ContentType.Number;
                                paramTotalPieces.Value = partialMessage.Mail.ContentType.Total;

                                cmd.ExecuteNonQuery();
                            }

                            // commit changes in cache
                            tran.Commit();
                        }

                        success = true;
                    }
                    catch
                    {
                        //some error.
                    }
                }

                // After five failed inserts, the piece goes back on the queue instead of into the
                // cache.
                if (!success)
                {
                    // return it back
                    messages.Enqueue(partialMessage, true);

                    // fail
                    return EnumPartialEmailParserResult.Failed;
                }

                // Load all pieces to see whether we need to wait
                int total = partialMessage.Mail.ContentType.Total;
                // A piece without a usable total borrows the total recorded by another piece of
                // the same message_id, if one has been stored.
                if (total <= 0)
                {
                    using (var getTotalCmd = new SQLiteCommand(conn))
                    {
                        SQLiteParameter paramType = new SQLiteParameter();
                        paramType.Value = (int)CacheEmlType.Partial;

                        SQLiteParameter paramMessageId = new SQLiteParameter();
                        paramMessageId.Value = partialMessage.Mail.ContentType.Id;

                        getTotalCmd.CommandText = SELECT_EML_CACHE_PARTIAL_TOTAL;

                        getTotalCmd.Parameters.Add(paramType);
                        getTotalCmd.Parameters.Add(paramMessageId);

                        // ExecuteScalar returns null when no row matched. The SQLite integer comes
                        // back as a long, hence Convert.ToInt32.
                        object ret = getTotalCmd.ExecuteScalar();
                        if (ret != null)
                        {
                            total = Convert.ToInt32(ret);
                        }
                    }
                }

                // Cannot decode its total
                if (total <= 0)
                {
                    // The piece stays cached, so a later piece that carries the total can complete
                    // the set.
                    return EnumPartialEmailParserResult.Incomplete;
                }

                using (var countCmd = new SQLiteCommand(conn))
                {
                    SQLiteParameter paramType = new SQLiteParameter();
                    paramType.Value = (int)CacheEmlType.Partial;

                    SQLiteParameter paramMessageId = new SQLiteParameter();
                    paramMessageId.Value = partialMessage.Mail.ContentType.Id;

                    countCmd.CommandText = SELECT_EML_CACHE_PARTIAL_COUNT;

                    countCmd.Parameters.Add(paramType);
                    countCmd.Parameters.Add(paramMessageId);

                    int count = 0;
                    // The count includes the piece just inserted. For example, with a total of 3
                    // and two pieces stored, this returns Incomplete; when the third arrives the
                    // count is 3 and loading proceeds.
                    object ret = countCmd.ExecuteScalar();
                    if (ret != null)
                    {
                        count = Convert.ToInt32(ret);
                    }

                    // Only fewer pieces than the total means waiting. Reaching or exceeding the
                    // total moves on to reassembly.
                    if (count < total)
                    {
                        return EnumPartialEmailParserResult.Incomplete;
                    }
                }

                // Load the mesages from database
                List<LfMailMessageWrapper> partials = new List<LfMailMessageWrapper>();
                // All pieces are read and deleted in one transaction. After the commit they are
                // gone from the cache whether or not reassembly then succeeds.
                using (var getAllPartialsTran = conn.BeginTransaction())
                {
                    SQLiteParameter paramType = new SQLiteParameter();
                    paramType.Value = (int)CacheEmlType.Partial;

                    SQLiteParameter paramMessageId = new SQLiteParameter();
                    paramMessageId.Value = partialMessage.Mail.ContentType.Id;
                    using (var getAllPartialCmd = new SQLiteCommand(conn))
                    {
                        getAllPartialCmd.CommandText = SELECT_EML_CACHE_PARTIAL;

                        getAllPartialCmd.Parameters.Add(paramType);
                        getAllPartialCmd.Parameters.Add(paramMessageId);

                        using (var reader = getAllPartialCmd.ExecuteReader())
                        {
                            using (var deleteCmd = new SQLiteCommand(conn))
                            {
                                deleteCmd.CommandText = DELETE_EML_CACHE;
                                SQLiteParameter paramId = new SQLiteParameter();
                                deleteCmd.Parameters.Add(paramId);

                                while (reader.Read())
                                {
                                    string id = reader.GetString(0);
                                    byte[] message = GetBytes(reader.GetStream(2));
                                    List<string> accountIds = ConvertAccountId(reader.GetString(3));
                                    int timeStamp = reader.GetInt32(4);

                                    partials.Add(LfMailMessageWrapper.CreateExisting(id, null, message, accountIds, ConvertDateTime(timeStamp)));

                                    // remove it from cache
                                    paramId.Value = id;
                                    deleteCmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // commit changes in cache
                    getAllPartialsTran.Commit();
                }

                // Reassemble the partial messages
                ReassmeblyPartialMail reassmeblyPartialMail = new ReassmeblyPartialMail();
                LfMailMessageWrapper reassembledMessage;
                // On success, only the reassembled message is enqueued and the pieces are not.
                if (reassmeblyPartialMail.TryReassembly(partials, out reassembledMessage))
                {
                    messages.Enqueue(reassembledMessage, forcibly: false);

                    //success
                    return EnumPartialEmailParserResult.Success;
                }
                else
                {
                    // return it back
                    foreach (LfMailMessageWrapper message in partials)
                    {
                        messages.Enqueue(message, forcibly: false);
                    }

                    return EnumPartialEmailParserResult.Failed;
                }
            }
        }

        #endregion

        /// <summary>
        /// VACUUM rebuilds the database file to reclaim space left by deleted rows. It cannot run
        /// inside a transaction, so none is opened here. Errors are ignored.
        /// </summary>
        public void CompactDatabase()
        {
            try
            {
                using (var conn = new SQLiteConnection(GetConnectionString()))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "vacuum;";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                // skip
            }
        }


        #region convert

        /// <summary>
        /// The string is rebuilt on each call from the same fields, so every connection uses
        /// identical settings.
        /// </summary>
        private string GetConnectionString()
        {
            return new SQLiteConnectionStringBuilder
            {
                DataSource = _dbfile,
                Version = 3,
                CacheSize = 4000,
                DefaultTimeout = 60000
            }.ToString();
        }

        /// <summary>
        /// Null becomes an empty string. For example, ["a","b"] becomes "a;b".
        /// </summary>
        private string ConvertAccountId(List<string> accountIds)
        {
            if (accountIds == null)
            {
                return "";
            }
            return String.Join(";", accountIds);
        }

        private List<string> ConvertAccountId(string accountIds)
        {
            // RemoveEmptyEntries turns an empty column into an empty list and drops blanks, so
            // "a;;b" becomes ["a","b"].
            return new List<string>(accountIds.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private byte[] GetBytes(Stream stream)
        {
            // The stream is disposed here in both paths. A MemoryStream is copied out directly;
            // any other stream is first read into a new buffer.
            using (stream)
            {
                if (stream is MemoryStream)
                {
                    return ((MemoryStream)stream).ToArray();
                }

                using (MemoryStream os = new MemoryStream())
                {
                    stream.CopyTo(os);
                    return os.ToArray();
                }
            }
        }

        /// <summary>
        /// Gives whole seconds since the Unix epoch. Times at or before the epoch become 0, and
        /// fractions are truncated: 1970-01-01 00:01:30.7 becomes 90. DateTime.Kind is not checked,
        /// so a local time is stored as if it were UTC.
        /// </summary>
        private int ConvertDateTime(DateTime dt)
        {
            if (dt > UnixTime)
            {
                var diff = dt.Subtract(UnixTime).TotalSeconds;
                var totalSeconds = (int)diff;
                // A cast result that comes out negative is stored as Int32.MaxValue.
                return totalSeconds >= 0 ? totalSeconds : Int32.MaxValue;
            }
            else
            {
                return 0;
            }
        }

        private DateTime ConvertDateTime(int dt)
        {
            // The result is UTC and sub-second precision is lost, because only whole seconds were
            // stored.
            return UnixTime.AddSeconds(dt);
        }

        #endregion
    }
}
