/*
 * Imports one monitored file into the repository as a job, then moves, deletes or leaves the
 * source file. Execute drives the run: it checks the schedule and whether the file is ready, calls
 * the abstract ImportFile that a subclass supplies, and then sends the file to the success or
 * failed folder that ParseDirectory resolves. The helpers for subclasses resolve token-based
 * folder and document names, find or create folders and documents, and turn profile field and tag
 * settings into values. They also merge those values into existing documents according to the
 * collision mode, and bring in PDF pages with optional OCR. Token values come through a cascade
 * context built in the constructor; its Count and ProfileCount values are persisted under one
 * static lock that all instances share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using Obnevio.DistributedProcessing.Common;
using Obnevio.DistributedProcessing.Modules.OcrLfEntryModuleInterface;
using Obnevio.ImportAgent.Logging;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;
using Obnevio.ImportAgent.Service;
using Obnevio.DocumentServices;
using Obnevio.PdfServices;

namespace Obnevio.ImportAgent.Service
{
	/// <summary>
	/// Base class for per-file import jobs. It also acts as a token context, so counter, logon and
	/// similar tokens inside profile strings can resolve through GetIATokenValue.
	/// </summary>
	public abstract class ExecuteProfileFile : ExecuteJob, Obnevio.ImportAgent.Library.IIATokenSubstituteContext
	{
		/// <summary>
		/// Chunk size for copying page images and OCR text: 262144 elements, which are bytes for
		/// the image copy and chars for the text copy.
		/// </summary>
		public const int bufferMaxSize = 0x40000;
		/// <summary>
		/// A folder path is rejected once its length reaches this value, so the longest accepted
		/// folder path is 247 characters.
		/// </summary>
		private const int LongestDirLength = 248;
		/// <summary>
		/// The same rule applies to the full destination file path, so 259 characters is the
		/// longest accepted.
		/// </summary>
		private const int LongestPathLength = 260;
		protected ExecuteProfile _eProfile;
		protected Profile _profile;
		protected ISettingProvider _settingProvider;
		protected LongFileInfo _file;
		/// <summary>
		/// Cascade of the file-based context and this instance, built in the constructor and used
		/// by ParseDirectory to resolve success and failed folders.
		/// </summary>
		protected IIATokenSubstituteContext _tokenSubstituteContext;
		/// <summary>
		/// Token parser with every token registered; every name, folder, field and tag resolution
		/// in this class goes through it.
		/// </summary>
		protected Obnevio.ImportAgent.Library.Token _tokenResolver;
		/// <summary>
		/// Cached profile counter. Once it is set, later ProfileCount lookups for this file reuse
		/// it instead of advancing the stored counter again.
		/// </summary>
		protected string _profileCountValue;
		/// <summary>
		/// Cached global counter, with the same once-per-file behaviour as the profile counter.
		/// </summary>
		protected string _countValue;
		/// <summary>
		/// Static, so every file job in the process serialises its load, increment and save of the
		/// persisted counters.
		/// </summary>
		internal static object CountWriteLock = new object();
		private static readonly string LfFieldPrefix = Obnevio.ImportAgent.Library.Resource.STR_LFField_Prefix;
		/// <summary>
		/// Group 1 captures everything after the field prefix, and ReplaceFieldToken uses it as the
		/// field name.
		/// </summary>
		private static readonly string pattern = LfFieldPrefix + @"(.*)";

		/// <summary>
		/// States for SubstituteFieldTokens: copying plain text, having just seen '%', and reading
		/// the body of a "%(...)" token.
		/// </summary>
		private enum ParseState
		{
			Normal,
			Percent,
			TokenName,
		}


		/// <summary>
		/// Imports _file into the repository. Returning false ends the job in Execute without the
		/// success move, the delete or the file count.
		/// </summary>
		public abstract bool ImportFile(ExecutionContext context);

		protected ExecuteProfileFile(ExecuteProfile eProfile, Profile profile, ISettingProvider settingProvider, LongFileInfo file)
		{
			_eProfile = eProfile;
			_profile = profile;
			_settingProvider = settingProvider;
			_file = file;
			_tokenResolver = new Library.Token();
			// Registration has to happen before any Parse call made through this resolver.
			_tokenResolver.RegisterAllTokens();
			// The file-based context, built from the monitored directory, the file and the profile
			// user, is placed ahead of this instance in the cascade.
			IIATokenSubstituteContext[] contexts = new IIATokenSubstituteContext[] { new Library.IAFileTokenSubstituteContext(profile.strMonitoredDirectory, _file, profile.strUsername), this };
			_tokenSubstituteContext = new Library.IACascadeTokenSubstituteContext(contexts);
		}

		/// <summary>
		/// Find Success and Failed Subfolders which exceed path length
		/// </summary>
		/// <returns></returns>
		private bool ValidateMovePath()
		{
			// Both folders and both resulting file paths are checked against the limits. Example:
			// a 240-character success path plus a separator and a 20-character name gives 261,
			// which is rejected.
			string successPath = GetSuccessSubfolder();
			string failedPath = GetFailedSubfolder();
			// If folder or entry file path length is not allowed
			if (successPath.Length >= LongestDirLength || failedPath.Length >= LongestDirLength
				|| LongPath.Combine(successPath, _file.Name).Length >= LongestPathLength
				|| LongPath.Combine(failedPath, _file.Name).Length >= LongestPathLength)
			{
				// The too-long reason is logged under the general profile-file error, and false is
				// returned without moving anything.
				Logging.LfIALogWrapper.ImportError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorExecutingProfileFile"), _profile.ProfileName, _file.FullName, Resource.ErrorPathTooLongMessage), string.Empty);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Runs the job for one file. Each early return and the normal end call CompleteOneJob.
		/// Only a run that reaches the end, including after a caught error, also calls
		/// CompleteOneFile.
		/// </summary>
		public override void Execute(ExecutionContext context)
		{
			// The job does not qualify to run against the criteria defined by the owning profile;
			// Skip the action;
			if (!_eProfile.OnSchedule(_profile))
			{
				// The job is still reported complete even though no import was attempted.
				_eProfile.CompleteOneJob();
				return;
			}
			// Records whether ReadOnly was cleared here, so the attribute can be put back before
			// the file is moved.
			bool readonlyflag = false;
			try
			{
				// Validate success folder;
				string successDir = GetSuccessDirectory();
				string successPath = GetSuccessSubfolder();
				if (!string.IsNullOrEmpty(successDir))
				{
					// ReadOnly is cleared only when a success directory is configured. The flag is
					// known to be set at this point, so subtracting its value clears exactly that
					// bit.
					if ((_file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						_file.Attributes = (FileAttributes)((int)(_file.Attributes) - (int)((int)(FileAttributes.ReadOnly)));
						readonlyflag = true;
					}
				}

				// The status decides whether the file is imported now. Hidden, system, too-new or
				// inaccessible files come back as NoProcess, and a file held open elsewhere comes
				// back as Locked.
				IAFileStatus IsLockedStatus = IsLocked(_file);
				switch (IsLockedStatus)
				{
					case IAFileStatus.NoProcess: // The file needs to be ignored, don't do anything to this file;
						{
							_eProfile.CompleteOneJob();
							return;
						}
					case IAFileStatus.Locked: // The file is locked, it may be open in another app; Don't log that as an error;
						{
							Logging.LfIALogWrapper.ImportResult(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("FileLocked"), _file.FullName));
							_eProfile.CompleteOneJob();
							return;
						}
					default: // process this file
						break;
				}
				// A false result skips logging, moving, deleting and the file count, so the file
				// stays where it is.
				if (!ImportFile(context))
				{
					_eProfile.CompleteOneJob();
					return;
				}

				Logging.LfIALogWrapper.ImportResult(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("FileImported"), _file.FullName));
				// With no success subfolder configured, the imported source file is deleted
				// instead of moved.
				if (!string.IsNullOrEmpty(successPath))
				{
					if (readonlyflag)
					{
						// The attribute is restored before the move, so the moved file keeps its
						// ReadOnly state.
						_file.Attributes = (FileAttributes)((int)(_file.Attributes) + (int)((int)(FileAttributes.ReadOnly)));
					}
					// If the success move fails, the file goes to the failed subfolder when one is
					// configured; otherwise it stays in place.
					if (!MoveFileToSuccessFolder(successPath))
					{
						string failedDir = GetFailedDirectory();
						string failedPath = GetFailedSubfolder();
						if (failedPath != null && failedPath != "")
						{
							MoveFiletoFailedFolder(failedPath);
						}
					}
				}
				else
				{
					DeleteFile();
				}
			}
			catch (ObnevioRepositoryException e)
			{
				// Repository errors are logged together with their error code and otherwise
				// handled like any other failure.
				Logging.LfIALogWrapper.ImportError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorExecutingProfileFile"), _profile.ProfileName, _file.FullName, e.Message), e.StackTrace, e.ErrorCode);
				string failedDir = GetFailedDirectory();
				string failedPath = GetFailedSubfolder();
				// Without a failed subfolder, a file that failed to import stays in the monitored
				// directory.
				if (failedPath != null && failedPath != "")
				{
					if (readonlyflag)
					{
						_file.Attributes = (FileAttributes)((int)(_file.Attributes) + (int)((int)(FileAttributes.ReadOnly)));
					}
					MoveFiletoFailedFolder(failedPath);
				}
			}
			catch (Exception e)
			{
				// Any other error is logged with its message and stack trace, and the file is
				// routed the same way.
				Logging.LfIALogWrapper.ImportError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorExecutingProfileFile"), _profile.ProfileName, _file.FullName, e.Message), e.StackTrace);
				string failedDir = GetFailedDirectory();
				string failedPath = GetFailedSubfolder();
				if (failedPath != null && failedPath != "")
				{
					if (readonlyflag)
					{
						_file.Attributes = (FileAttributes)((int)(_file.Attributes) + (int)((int)(FileAttributes.ReadOnly)));
					}
					MoveFiletoFailedFolder(failedPath);
				}
			}
			// A true result from CompleteOneFile is treated as reaching the demo limit and is
			// logged as a license error.
			if (_eProfile.CompleteOneFile())
			{
				LfIALogWrapper.LicenseError(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("DemoLimitReached"));
			}
			_eProfile.CompleteOneJob();
		}

		/// <summary>
		/// Returns false instead of throwing. The error is logged as a move error, and Execute then
		/// tries the failed folder.
		/// </summary>
		public bool MoveFileToSuccessFolder(string strDestinationFolder)
		{
			try
			{
				MoveFileInternal(strDestinationFolder);
				return true;
			}
			catch (System.Exception e)
			{
				Logging.LfIALogWrapper.MoveError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorMoveFile"), _file.FullName, strDestinationFolder, e.Message), e.StackTrace);
			}
			return false;
		}

		/// <summary>
		/// Same contract as MoveFileToSuccessFolder, but passes isError as true to
		/// MoveFileInternal.
		/// </summary>
		public bool MoveFiletoFailedFolder(string strDestinationFolder)
		{
			try
			{
				//This is the error situation
				MoveFileInternal(strDestinationFolder, true);
				return true;
			}
			catch (System.Exception e)
			{
				Logging.LfIALogWrapper.MoveError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorMoveFile"), _file.FullName, strDestinationFolder, e.Message), e.StackTrace);
			}
			return false;
		}

		/// <summary>
		/// Move instance of _file to destination path
		/// </summary>
		internal void MoveFile(string strDestinationFolder, LongFileInfo file)
		{
			//create a long string as the destination path
			string strThisDestinationPath = strDestinationFolder;
			// An empty folder string throws here from the index. A trailing separator is added
			// only once, so "D:\Done" and "scan.tif" give "D:\Done\scan.tif".
			if (strThisDestinationPath[strThisDestinationPath.Length - 1] != '\\')
			{
				strThisDestinationPath += ("\\");
			}
			strThisDestinationPath += file.Name;
			//if the file exists get another counter
			string strDestinationFileWithoutExt = strThisDestinationPath;
			string strFileExt = "";
			// The extension is split off only when the last dot comes after the last backslash. So
			// "D:\v1.2\scan" has no extension, and any counter suffix goes at the very end.
			int nLastDotIndex = strDestinationFileWithoutExt.LastIndexOf(".");
			int nLastSlashIndex = strDestinationFileWithoutExt.LastIndexOf("\\");
			if (nLastDotIndex >= 0 && nLastDotIndex > nLastSlashIndex)
			{
				strFileExt = strDestinationFileWithoutExt.Substring(nLastDotIndex, strDestinationFileWithoutExt.Length - nLastDotIndex);
				strDestinationFileWithoutExt = strDestinationFileWithoutExt.Substring(0, nLastDotIndex);
			}
			// Counter names start at 2: if "scan.tif" exists, the next tries are "scan (2).tif",
			// "scan (3).tif" and so on until a free name turns up.
			int nCounter = 1;
			while (LongFile.Exists(strThisDestinationPath))
			{
				nCounter++;
				strThisDestinationPath = strDestinationFileWithoutExt + " (" + nCounter.ToString() + ")" + strFileExt;
			}

			// Up to three attempts are made, and each one rechecks and recreates the destination
			// folder if it is missing. The third DirectoryNotFoundException is rethrown, and any
			// other exception leaves at once.
			for (int i = 0; i < 3; i++)
			{
				try
				{
					if (!LongDirectory.Exists(strDestinationFolder))
						LongDirectory.CreateDirectory(strDestinationFolder);

					file.MoveTo(strThisDestinationPath);
					break;
				}
				catch (DirectoryNotFoundException e)
				{
					if (i == 2)
						throw e;
					continue;
				}
			}
		}

		/// <summary>
		/// Override point for subclasses. The base moves _file with MoveFile and does not use
		/// isError.
		/// </summary>
		protected virtual void MoveFileInternal(string strDestinationFolder, bool isError = false)
		{
			MoveFile(strDestinationFolder, _file);
		}

		/// <summary>
		/// Delete errors are logged rather than thrown, so Execute carries on to the file count.
		/// </summary>
		public void DeleteFile()
		{
			try
			{
				DeleteFileInternal();
			}
			catch (System.Exception e)
			{
				Logging.LfIALogWrapper.DeleteError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorDeleteFile"), _file.FullName, e.Message), e.StackTrace);
			}
		}

		/// <summary>
		/// Override point for subclasses; the base deletes _file directly.
		/// </summary>
		protected virtual void DeleteFileInternal()
		{
			_file.Delete();
		}

		/// <summary>
		/// Returns only the base success directory; Execute uses it just to decide whether to clear
		/// ReadOnly.
		/// </summary>
		public string GetSuccessDirectory()
		{
			return ParseDirectory(_profile.strSuccessDirectory);
		}

		/// <summary>
		/// The success directory and subfolder are combined before token parsing, so tokens in
		/// either part resolve. ParseDirectory then anchors a relative result to the monitored
		/// directory.
		/// </summary>
		public string GetSuccessSubfolder()
		{
			return ParseDirectory(LongPath.Combine(_profile.strSuccessDirectory, _profile.strSuccessSubfolder), _profile.strUsername);
		}

		public string GetFailedDirectory()
		{
			return ParseDirectory(_profile.strFailedDirectory);
		}

		/// <summary>
		/// Same as GetSuccessSubfolder, using the failed directory and failed subfolder.
		/// </summary>
		public string GetFailedSubfolder()
		{
			return ParseDirectory(LongPath.Combine(_profile.strFailedDirectory, _profile.strFailedSubfolder), _profile.strUsername);
		}

		/// <summary>
		/// Replaces "%(...)" tokens whose body starts with the field prefix with the profile's
		/// values for that field, and leaves other text and unreplaced tokens as written. Example:
		/// with values "A" and "B" configured for the named field, "Doc-%(token)" becomes
		/// "Doc-A;B". A null input or context throws ArgumentNullException.
		/// </summary>
		public string SubstituteFieldTokens(string input, Obnevio.ImportAgent.Library.IIATokenSubstituteContext context, Session session)
		{
			if (input == null)
				throw new ArgumentNullException("input");

			if (context == null)
				throw new ArgumentNullException("context");

			StringBuilder lfFieldToken = new StringBuilder();
			bool hasFieldToken = false;
			int tokenStart = 0;
			// sb collects the output. A replaced token contributes its values, and a token that is
			// not replaced is copied back raw from tokenStart.
			StringBuilder sb = new StringBuilder(input.Length);
			ParseState state = ParseState.Normal;
			// We use a simple state machine to eat up token symbols
			// And also to track the braces within the tokens.
			int tokenLevel = 0;
			for (int i = 0; i < input.Length; i++)
			{
				switch (state)
				{
					case ParseState.Normal:
						{
							// A '%' is held back until the next character shows whether a token
							// starts.
							if (input[i] == '%')
								state = ParseState.Percent;
							else
								sb.Append(input[i]);
							break;
						}
					case ParseState.Percent:
						{
							if (input[i] == '(')
							{
								tokenLevel++;
								// tokenStart points at the '%', so a failed replacement can copy
								// back the whole "%(...)" text.
								tokenStart = i - 1;
								lfFieldToken.Length = 0;
								state = ParseState.TokenName;
							}
							else
							{
								// A '%' not followed by '(' is written back with that character,
								// so "50%x" is unchanged. In "%%(F)" the second '%' is consumed
								// here, so "(F)" stays plain text.
								sb.Append('%');
								sb.Append(input[i]);
								state = ParseState.Normal;
							}
							break;
						}
					case ParseState.TokenName:
						{
							if (input[i] == ')')
							{
								// Only the ')' that brings the depth back to zero closes the
								// token; inner ones stay part of the body.
								if (tokenLevel == 1)
								{
									// We should end the token
									if (ReplaceFieldToken(lfFieldToken.ToString(), sb, context, session))
									{
										// Successeful
										hasFieldToken = true;
									}
									else
									{
										// Failed to replace. We will have to treat the token as normal string.
										sb.Append(input, tokenStart, i - tokenStart + 1);
									}

									tokenLevel--;
									state = ParseState.Normal;
									lfFieldToken.Length = 0;
								}
								else
								{
									// An inner ')' lowers the depth and is kept in the token body.
									tokenLevel--;
									lfFieldToken.Append(input[i]);
								}
							}
							else if (input[i] == '(')
							{
								tokenLevel++;
								lfFieldToken.Append(input[i]);
							}
							else
							{
								lfFieldToken.Append(input[i]);
							}
							break;
						}
				}
			}
			// We return here to avoid the costs of the unnecessary memory allocations.
			if (!hasFieldToken)
				return input;
			// Reached only when at least one token was replaced, because otherwise input is
			// returned untouched. A final state other than Normal means the input ended while text
			// was held back, and that text is restored here.
			switch (state)
			{
				case ParseState.Percent:
					{
						// Special case: if the token string ends with % symbol, we need to append it (otherwise it gets eaten by the state machine.
						sb.Append('%');
						break;
					}
				case ParseState.Normal:
					{
						break;
					}
				case ParseState.TokenName:
					{
						// An unfinished token at the very start of input throws
						// NotSupportedException. Otherwise the rest of the input from its '%' is
						// appended raw, so "x%(F)y%(open" keeps "%(open".
						if (tokenStart == 0)
							throw new NotSupportedException();

						sb.Append(input, tokenStart, input.Length - tokenStart);
						break;
					}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Tries to see if what we have is a LF Field token. Uses regular expression to gather the Field name and gets its value.
		/// </summary>
		/// <param name="token">The FieldToken. This token can have other tokens - It will be recursively replaced.</param>
		/// <param name="output">The result string after applying the Token.</param>
		/// <returns>True if the token is a field token, false otherwise.</returns>
		private bool ReplaceFieldToken(string token, StringBuilder output, Obnevio.ImportAgent.Library.IIATokenSubstituteContext ti, Session session)
		{
			// The prefix is matched anywhere in the token text, and group 1 of the first match
			// becomes the field name.
			MatchCollection mc = Regex.Matches(token, pattern);
			if (mc.Count == 0)		// Token is not a field token
			{
				return false;
			}
			token = mc[0].Groups?[1].Value;
			// A field not listed in the profile leaves the token unreplaced, and the caller copies
			// it back as text.
			if (_profile.ldFields.Contains(token))	// Replace it only if Field token is present in the Profile object
			{
				List<string> values = _profile.ldFields[token] as List<string>;
				FieldInfo fi = Field.GetInfo(token, session);
				// Passing no document selects the four-argument overload. A null result, from a
				// field with no configured values, becomes an empty array, which joins to an empty
				// string.
				Object[] fieldValue = this.GetFieldValue(null, fi, values.ToArray(), ti) ?? new Object[0];
				for (int index = 0; index < fieldValue.Length; index++)
				{
					// Date fields become short date strings in the current culture; other types
					// keep their values and are formatted by string.Join.
					fieldValue[index] = ConstructFieldValue(fieldValue[index], fi.FieldType);
				}
				// Multiple values are joined with ';', so values "A" and "B" give "A;B".
				output.Append(string.Join(";", fieldValue));
				return true;
			}
			return false;

		}

		/// <summary>
		/// Constructs field value that can be cast into string
		/// </summary>
		private Object ConstructFieldValue(Object fieldValue, RepositoryAccess.FieldType fieldType)
		{
			// A value that cannot be cast to DateTime for a Date field is logged and returned
			// unchanged, so the join still succeeds.
			object retVal = null;
			try
			{
				if (fieldType == RepositoryAccess.FieldType.Date)
				{
					retVal = ((DateTime)fieldValue).ToShortDateString();
				}
				else
				{
					retVal = fieldValue;
				}
			}
			catch (Exception e)
			{
				LfIALogWrapper.FieldValueError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorConstructFieldValue"), _file.FullName, e.Message));
				retVal = fieldValue;
			}
			return retVal;
		}

		/// <summary>
		/// Resolves the profile's repository folder path: plain tokens first, then field tokens,
		/// then a leading backslash is ensured. In AlternateFolder and RejectFile modes the folder
		/// must already exist; if it does not, the alternate path is used or the file is rejected
		/// with an exception. The alternate path only goes through plain token parsing.
		/// </summary>
		public string GetFolderName(Session LFDatabase, Profile profile, Obnevio.ImportAgent.Library.IIATokenSubstituteContext ti)
		{
			string strFolder = _tokenResolver.Parse(profile.strLfFolder, ti);
			strFolder = this.SubstituteFieldTokens(strFolder, ti, LFDatabase);
			// For example, "Invoices" becomes "\Invoices", and an empty result becomes "\".
			if (strFolder.Length == 0 || strFolder[0] != '\\')
			{
				strFolder = strFolder.Insert(0, "\\");
			}
			if (profile.nFolderHandling == FolderHandling.AlternateFolder || profile.nFolderHandling == FolderHandling.RejectFile)
			{
				// This is an existence check only; passing false means nothing is created.
				FolderInfo entryInfo = GetFolder(LFDatabase, strFolder, false);
				if (entryInfo == null)
				{
					if (profile.nFolderHandling == FolderHandling.RejectFile)
					{
						throw new Exception(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("FolderNotExist"));
					}
					strFolder = _tokenResolver.Parse(profile.strAltLfFolder, ti);
					if (strFolder.Length == 0 || strFolder[0] != '\\')
					{
						strFolder = strFolder.Insert(0, "\\");
					}
				}
				else
				{
					// The found folder is needed only to prove that it exists, so it is released
					// here.
					entryInfo.Dispose();
				}
			}
			return strFolder;
		}

		/// <summary>
		/// Looks up a folder by path and follows shortcuts that point to folders or volumes. When
		/// asked, it creates missing folders from the root down by recursing on the parent path.
		/// Returns null when nothing is found and creation is off.
		/// </summary>
		public RepositoryAccess.FolderInfo GetFolder(Session Database, string strFolderPath, bool bCreateIfNotExists)
		{
			// The leading backslash is normalised so the parent split always finds a separator.
			if (strFolderPath.Length == 0 || strFolderPath[0] != '\\')
				strFolderPath = "\\" + strFolderPath;
			FolderInfo LFFolder = null;
			try
			{
				EntryInfo entryInfo = Entry.GetEntryInfo(strFolderPath, Database);
				if (entryInfo.EntryType == RepositoryAccess.EntryType.Shortcut)
				{
					ShortcutInfo shortcutInfo = entryInfo as ShortcutInfo;
					if (shortcutInfo.TargetType == RepositoryAccess.EntryType.Folder || shortcutInfo.TargetType == RepositoryAccess.EntryType.Volume)
						LFFolder = Entry.GetEntryInfo(shortcutInfo.TargetId, Database) as FolderInfo;
				}
				else if (entryInfo.EntryType == RepositoryAccess.EntryType.Folder || entryInfo.EntryType == RepositoryAccess.EntryType.Volume)
					LFFolder = entryInfo as FolderInfo;
			}
			catch (ObnevioRepositoryException e)
			{
				// This error code is passed on. Any other repository error is taken as "not found"
				// and may lead to creation below.
				if (((long)e.ErrorCode).CompareTo(0x80041BBCL) == 0)
				{	// Error create Lf folder
					throw;
				}
				//Hit a valid server error (folder may not exist);
			}
			// The root and the empty path are never created, so a missing root yields null.
			if (LFFolder == null && bCreateIfNotExists && strFolderPath != "\\" && strFolderPath != "")
			{
				// Determine parent folder
				int nSlashIndex = strFolderPath.LastIndexOf("\\");
				string strParentPath = "";
				string strFolderName = "";
				if (nSlashIndex >= 0)
				{
					strParentPath = strFolderPath.Substring(0, nSlashIndex);
					strFolderName = strFolderPath.Substring(nSlashIndex + 1, strFolderPath.Length - nSlashIndex - 1);
				}
				else
				{
					strParentPath = "";
					strFolderName = strFolderPath;
				}

				// Get parent folder
				FolderInfo parentFolder = GetFolder(Database, strParentPath, true);

				// If the parent folder is found or created, the current folder needs creating.
				if (strFolderName != "")
				{
					try
					{
						// Now create new folder
						LFFolder = new FolderInfo(Database);
						// FailIfExists makes a concurrent creation of the same name surface as the
						// duplicate error handled below.
						LFFolder.Create(parentFolder, strFolderName, EntryNameOption.FailIfExists);
						LFFolder.Dispose();
					}
					catch (ObnevioRepositoryException e)
					{
						if (LFFolder != null)
						{
							try
							{
								LFFolder.Dispose();
							}
							catch
							{
							}
						}
						// On a duplicate the name already exists, so the loop reads it back
						// instead of failing.
						if (e.ErrorCode == 9002)
						{	// e_Duplicate
							int retries = 5;
							while (true)
							{
								try
								{
									// The entry under the parent is read by name. A folder or
									// volume is returned directly, and a shortcut is followed to
									// its folder or volume target.
									EntryInfo entryInfo = Entry.GetEntryInfo(parentFolder, strFolderName, Database);
									if (entryInfo.EntryType == EntryType.Folder || entryInfo.EntryType == EntryType.Volume)
									{
										return entryInfo as FolderInfo;
									}
									else if (entryInfo.EntryType == RepositoryAccess.EntryType.Shortcut)
									{
										ShortcutInfo shortcutInfo = entryInfo as ShortcutInfo;
										if (shortcutInfo.TargetType == RepositoryAccess.EntryType.Folder || shortcutInfo.TargetType == RepositoryAccess.EntryType.Volume)
											return Folder.GetFolderInfo(shortcutInfo.TargetId, Database);
									}

									// If the existing entry is neither a folder nor a shortcut to
									// one, the name gets this fixed prefix (cut to 255 characters)
									// and a folder with that name is created. The loop then reads
									// it back, and retries are reset only when the prefix is first
									// added.
									string prefix = "A75D49FA-6915-4F25-BC67-81E8E2055ABD DUPLICATED ";
									if (!strFolderName.StartsWith(prefix))
									{
										strFolderName = prefix + strFolderName;
										strFolderName = ((int)strFolderName.Length > 255) ? strFolderName.Substring(0, 255) : strFolderName;
										retries = 5;
									}
									// Keep trying to get the folder
									try
									{
										// Creation errors here are ignored, because the next pass
										// of the loop reads the entry back or retries.
										using (FolderInfo tempFolder = new FolderInfo(Database))
											tempFolder.Create(parentFolder, strFolderName, EntryNameOption.FailIfExists);
									}
									catch (Obnevio.RepositoryAccess.ObnevioRepositoryException)
									{
									}
								}
								catch (ObnevioRepositoryException innerEx)
								{
									// A not-found read is retried up to five times, one second
									// apart, before the error is rethrown; any other error is
									// rethrown at once.
									if (innerEx.ErrorCode == 9001)
									{ // e_NotFound
										if (retries == 0)
											throw;
										retries--;
										System.Threading.Thread.Sleep(1000);
										continue;
									}
									throw;
								}
							}
						}
						throw;
					}
				}
				else
					LFFolder = parentFolder;
			}
			return LFFolder;
		}

		/// <summary>
		/// Resolves the naming convention into a document name. An empty name, or one containing
		/// the backslash used as the path separator here, throws.
		/// </summary>
		public string GetDocName(Profile profile, Library.IIATokenSubstituteContext ti)
		{
			string strDocName = _tokenResolver.Parse(profile.strNamingConvention, ti);
			if (strDocName.Length == 0)
				throw new Exception(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("DocNameEmpty"));
			if (strDocName.IndexOf("\\") >= 0)
				throw new Exception(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("BackslashInDocName"));
			return strDocName;
		}

		/// <summary>
		/// Builds "\folder\name" and looks the document up, returning null on any lookup error.
		/// Example: folder "Inbox" and name "scan" give "\Inbox\scan", and an empty folder gives
		/// "\scan".
		/// </summary>
		public DocumentInfo GetExistingDocument(Session LFDatabase, string strLfFolder, string strDocName, Library.IIATokenSubstituteContext ti)
		{
			string path = strLfFolder;
			if (path.Length == 0 || path[path.Length - 1] != '\\')
			{
				path += ("\\");
			}
			if (path[0] != '\\')
			{
				path = path.Insert(0, "\\");
			}
			path += (strDocName);
			DocumentInfo LFDoc = null;
			try
			{
				LFDoc = Document.GetDocumentInfo(path, LFDatabase);
			}
			catch
			{
				LFDoc = null;
			}
			return LFDoc;
		}

		/// <summary>
		/// Creates the document in the resolved folder, creating folders as needed and using the
		/// profile's volume when one is set. It then sets fields or the template and assigns tags.
		/// GenerateUniqueName lets the repository pick another name when the name is taken. If any
		/// later step throws, the new document is deleted and saved before the error is rethrown.
		/// </summary>
		public DocumentInfo CreateDocument(Session LFDatabase, string strLfFolder, string strDocName, Profile profile, Library.IIATokenSubstituteContext ti)
		{
			DocumentInfo LFDoc = null;
			bool ImportDocExists = false;
			try
			{
				FolderInfo LFFolder = GetFolder(LFDatabase, strLfFolder, true);
				LFDoc = new DocumentInfo(LFDatabase);
				//Import into Volume which is defined by Configuration Utility ImportAgent Explorer Panel
				VolumeInfo volume = GetImportVolume(profile, LFFolder);
				//do not import into volume
				if (volume == null)
				{
					LFDoc.Create(LFFolder, strDocName, EntryNameOption.GenerateUniqueName);
				}
				else
				{
					LFDoc.Create(LFFolder, strDocName, volume.Name, EntryNameOption.GenerateUniqueName);
				}

				//If this throws an error, do not delete doc
				ImportDocExists = true;
				// Field work runs when a template or any profile field is set. With no template
				// only field values are written; otherwise the template is set together with them.
				if (!String.IsNullOrEmpty(profile.strTemplate) || profile.ldFields.Count > 0)
				{
					try
					{
						// Group membership decides whether a field's values are filtered and given
						// row numbers.
						Dictionary<string, int> groupFields = GetGroupFields(profile.strTemplate, LFDatabase);
						FieldValueCollection newFields = new FieldValueCollection();
						foreach (DictionaryEntry item in profile.ldFields)
						{
							List<string> values = item.Value as List<string>;
							// Profile entries whose value is not a string list are skipped.
							if (values != null)
							{
								FieldInfo fi = Field.GetInfo(item.Key as string, LFDatabase);
								List<int> rowIndexes;
								bool isInGroup = groupFields.ContainsKey(fi.Name);
								Object[] fieldValue = this.GetFieldValue(LFDoc, fi, values.ToArray(), ti, isInGroup, out rowIndexes);
								SetFieldValue(newFields, fi, fieldValue, rowIndexes);
							}
						}

						if (String.IsNullOrEmpty(profile.strTemplate))
						{
							LFDoc.SetFieldValues(newFields);
						}
						else
						{
							LFDoc.SetTemplate(profile.strTemplate, newFields);
						}

						LFDoc.Save();


					}
					catch (ObnevioRepositoryException)
					{
						// Bad values are logged, except for the two read-only codes. The error is
						// then rethrown, so the outer handler deletes the document.
						ICollection<BadFieldValue> badvalues = LFDoc.GetBadFieldValues();
						if (badvalues.Count > 0)
						{
							StringBuilder sb = new StringBuilder(128);
							foreach (BadFieldValue value in badvalues)
							{
								if (value.ErrorCode != 9039 && value.ErrorCode != 9054) //ignore read only field errors 9039 and 9054
								{
									sb.Append(string.Format("{0}:{1}", value.ObjectName, value.Message));
								}
							}
							if (sb.Length > 0)
							{
								LfIALogWrapper.ImportError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorSetFieldValues"), sb.ToString()), string.Empty);
							}
						}
						throw;
					}
				}
				// Each tag is looked up by its profile key, and its comment value is token-parsed
				// before assignment.
				if (profile.ldTags.Count > 0)
				{
					foreach (DictionaryEntry item in profile.ldTags)
					{
						var taginfo = Tag.GetInfo(item.Key as string, LFDatabase);
						LFDoc.AssignTag(taginfo, _tokenResolver.Parse(item.Value as string, ti));

					}
				}
			}
			catch (System.Exception)
			{
				// ImportDocExists is set only after Create, so a failure before creation does not
				// attempt a delete.
				if (ImportDocExists == true && LFDoc != null)
				{
					LFDoc.Delete();
					LFDoc.Save();
				}
				LFDoc = null;
				throw;
			}

			return LFDoc;
		}

		/// <summary>
		/// Maps each template field name to its non-zero group id. Fields outside groups, and a
		/// blank template name, give no entries.
		/// </summary>
		protected Dictionary<string, int> GetGroupFields(string templateName, RepositoryAccess.Session session)
		{
			Dictionary<string, int> groupFields = new Dictionary<string, int>();
			if (!string.IsNullOrEmpty(templateName))
			{
				RepositoryAccess.TemplateInfo lfTemplate = RepositoryAccess.Template.GetInfo(templateName, session);
				foreach (FieldInfo fi in lfTemplate.Fields)
				{
					int groupid = lfTemplate.GetFieldGroupId(fi.Name);
					if (groupid != 0)
					{
						groupFields.Add(fi.Name, groupid);
					}
				}
			}
			return groupFields;
		}

		/// <summary>
		/// Find specific Volume for the file by configuration Utility ImportAgent Explorer Panel
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="LFParentFolder"></param>
		/// <returns></returns>
		public VolumeInfo GetImportVolume(Profile profile, FolderInfo LFParentFolder)
		{
			// A blank volume name returns null, and CreateDocument then creates the document
			// without a volume name.
			if (!String.IsNullOrEmpty(profile.strVolume))
			{
				return RepositoryAccess.Volume.GetInfo(profile.strVolume, LFParentFolder.Session);
			}
			return null;
		}

		/// <summary>
		/// Fields are merged before tags, and both steps return early for NoMergeOK.
		/// </summary>
		public void MergeDocumentProperties(DocumentInfo LFDoc, Profile profile, Obnevio.ImportAgent.Library.IIATokenSubstituteContext ti)
		{
			MergeFieldData(LFDoc, profile, ti);
			MergeTagData(LFDoc, profile, ti);
		}

		/// <summary>
		/// Decides whether the file may be processed now. It returns NoProcess for hidden or system
		/// files, files younger than the minimum age, and access or I/O failures outside the open
		/// probe. It returns Locked when opening for read-write fails with an IOException, and None
		/// when the file is ready.
		/// </summary>
		public IAFileStatus IsLocked(LongFileInfo fi)
		{
			FileStream stream = null;
			try
			{
				// Check exclusions;
				if ((fi.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
				{
					return IAFileStatus.NoProcess;
				}

				// Check minimum age;
				long i = _settingProvider.GetSettings().lMinimumAge;
				if (i > 0)
				{
					DateTime now = DateTime.Now;
					// If the last write time lies in the future, the creation time is used
					// instead.
					DateTime fileTime = now < fi.LastWriteTime ? fi.CreationTime : fi.LastWriteTime;
					TimeSpan ts = now.Subtract(fileTime);
					// The age is split into days, hours, minutes and seconds. Example: 90061 gives
					// 1 day (86400), the remainder 3661 gives 1 hour, the remainder 61 gives 1
					// minute, and 1 second is left, so the requirement is 1.01:01:01.
					int days = (int)i / (24 * 60 * 60);
					i %= 24 * 60 * 60;
					int hours = (int)i / (60 * 60);
					i %= 60 * 60;
					int minutes = (int)i / 60;
					i %= 60;
					TimeSpan required = new TimeSpan(days, hours, minutes, (int)i);
					if (ts < required)
					{
						return IAFileStatus.NoProcess;
					}
				}

				// Check locked;
				try
				{
					// Opening for read-write is the lock probe. The stream is closed at once, and
					// again in finally if it is still held.
					stream = fi.Open(FileMode.Open, FileAccess.ReadWrite);
					stream.Close();
				}
				catch (UnauthorizedAccessException)
				{	// begin access violation
					return IAFileStatus.NoProcess;		// caller may ignore log on this status
				}
				catch (IOException)
				{	// file locked
					return IAFileStatus.Locked;
				}
			}
			catch (UnauthorizedAccessException)
			{	// begin access violation
				return IAFileStatus.NoProcess;		// caller may ignore log on this status
			}
			catch (IOException)
			{	// file locked
				return IAFileStatus.NoProcess;
			}
			catch
			{	// let the caller log for all other status
				throw;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}

			return IAFileStatus.None;
		}

		#region Class Member
		#region IIATokenSubstituteContext.GetValue() methods

		/// <summary>
		/// Supplies values for the token types this class handles and returns false for any other
		/// type. Count and ProfileCount read the stored counter, save it plus one, and return the
		/// value as read. The listed computer, application, logon and variable tokens are reported
		/// as handled with an empty string or null.
		/// </summary>
		public virtual bool GetIATokenValue(Obnevio.ImportAgent.Library.Token.Type type, out object value)
		{
			switch (type)
			{
				case Obnevio.ImportAgent.Library.Token.Type.Count:
					{
						// The cached value makes every use of Count within one file return the
						// same number while the store advances only once.
						if (!String.IsNullOrEmpty(_countValue))
						{
							value = _countValue;
							return true;
						}
						lock (CountWriteLock)
						{
							_countValue = Persistence.LoadCount();
							long n = 0;
							long width = 0;
							try
							{
								// The width keeps zero padding. Example: stored "0041" gives n 42
								// and width 4, so "0042" is saved and "0041" is returned. If the
								// stored text is not a number, n and width stay 0 and "0" is
								// saved.
								n = long.Parse(_countValue);
								n++;
								width = _countValue.Length;
							}
							catch (Exception)
							{
								// We cannot do anything here really.
							}
							// No exception handling here. Let this code propagate upwards.
							Persistence.SaveCount(n.ToString("D" + width.ToString()));
							value = _countValue;
							return true;
						}
					}
				case Library.Token.Type.ProfileCount:
					{
						if (!String.IsNullOrEmpty(_profileCountValue))
						{
							value = _profileCountValue;
							return true;
						}
						lock (CountWriteLock)
						{
							_profileCountValue = Persistence.LoadProfileCount(_profile.ProfileName);
							long n = 0;
							long width = 0;
							try
							{
								n = long.Parse(_profileCountValue);
								n++;
								// The profile counter is capped at int.MaxValue, so once the
								// stored value reaches it, the same number is saved again.
								if(n > int.MaxValue)
								{
									n = int.MaxValue;
								}
								width = _profileCountValue.Length;
							}
							catch (Exception)
							{
								// We cannot do anything here really.
							}
							// No exception handling here. Let this code propagate upwards.
							Persistence.SaveProfileCount(_profile.ProfileName, n.ToString("D" + width.ToString()));
							value = _profileCountValue;
							return true;
						}
					}
				// Returning true with an empty or null value marks these types as handled here.
				case Obnevio.ImportAgent.Library.Token.Type.LfComputerName:
					{
						value = string.Empty;
						return true;
					}
				case Obnevio.ImportAgent.Library.Token.Type.LfComputerDomain:
					{
						value = string.Empty;
						return true;
					}
				case Obnevio.ImportAgent.Library.Token.Type.LfApplicationPath:
					{
						value = string.Empty;
						return true;
					}
				case Obnevio.ImportAgent.Library.Token.Type.LfApplicationFolder:
					{
						value = string.Empty;
						return true;
					}
				case Library.Token.Type.LfLogonUsername:
					{
						value = string.Empty;
						return true;
					}
				case Library.Token.Type.LfLogonDomain:
					{
						value = string.Empty;
						return true;
					}
				case Library.Token.Type.LfLogonDisplayName:
					{
						value = string.Empty;
						return true;
					}
				case Library.Token.Type.LfLogonFirstName:
					{
						value = string.Empty;
						return true;
					}
				case Library.Token.Type.LfLogonLastName:
					{
						value = string.Empty;
						return true;
					}
				case Obnevio.ImportAgent.Library.Token.Type.LfDocName:
					{
						value = null;
						return true;
					}
				case Obnevio.ImportAgent.Library.Token.Type.LfPageCount:
					{
						value = null;
						return true;
					}
				case Library.Token.Type.LfVariable:
					{
						value = string.Empty;
						return true;
					}

				case Library.Token.Type.LfVariable2:
					{
						value = null;
						return true;
					}

				case Library.Token.Type.LfVariable3:
					{
						value = string.Empty;
						return true;
					}

				case Library.Token.Type.LfRegDetails:
					{
						value = string.Empty;
						return true;
					}
			}
			// Unhandled types give false and a null value.
			value = null;
			return false;
		}
		#endregion IIATokenSubstituteContext.GetValue() methods

		/// <summary>
		/// Merges profile fields into an existing document's field collection according to
		/// nCollisionHandling, decides whether the template changes, and saves.
		/// AccumulateNoOverwrite fills only missing or null fields. AccumulateOverwrite replaces
		/// fields unless every new value is null or empty. AlwaysOverwrite rebuilds the collection
		/// from the profile alone.
		/// </summary>
		private void MergeFieldData(DocumentInfo LFDoc, Profile profile, Obnevio.ImportAgent.Library.IIATokenSubstituteContext ti)
		{
			if (profile.nCollisionHandling == CollisionHandling.NoMergeOK)
			{
				return;
			}

			Session session = LFDoc.Session;
			FieldValueCollection fieldCollection = LFDoc.GetFieldValues();
			// Set a flag if we need to replace the current template
			bool replaceTemplate = false;
			// With no profile template, an existing template is removed only under
			// AlwaysOverwrite. With a profile template, it is set when the document has none, or
			// when the names differ (ignoring case) under AccumulateOverwrite or AlwaysOverwrite.
			if (string.IsNullOrEmpty(profile.strTemplate))
			{
				// Replace the template if the document has a template
				if (!String.IsNullOrEmpty(fieldCollection.TemplateName))	// Document has a template name
				{
					if (profile.nCollisionHandling == CollisionHandling.AlwaysOverwrite)
						replaceTemplate = true;
				}
			}
			else // The document needs a template
			{
				// Get info about the old template
				TemplateInfo templateInfo = RepositoryAccess.Template.GetInfo(profile.strTemplate, session);
				// Check if the template matches the desired template
				if (string.IsNullOrEmpty(fieldCollection.TemplateName))
				{
					replaceTemplate = true;
				}
				else if (string.Compare(fieldCollection.TemplateName, templateInfo.Name, true) != 0)
				{
					switch (profile.nCollisionHandling)
					{
						case CollisionHandling.AccumulateOverwrite:
						case CollisionHandling.AlwaysOverwrite:
							replaceTemplate = true;
							break;
					}
				}
			}

			// Groups come from the profile's template, so the result is empty when the profile
			// names none.
			Dictionary<string, int> groupFields = GetGroupFields(profile.strTemplate, session);
			if (profile.nCollisionHandling == CollisionHandling.AccumulateNoOverwrite)
			{	// Overwrite empty fields
				foreach (DictionaryEntry item in profile.ldFields)
				{
					List<string> values = item.Value as List<string>;
					// Profile fields with no values are left alone in both accumulate modes.
					if (values != null && values.Count > 0)
					{
						FieldInfo fi = Field.GetInfo(item.Key as string, session);
						List<int> rowIndexes;
						bool isInGroup = groupFields.ContainsKey(fi.Name);
						Object[] fieldValues = this.GetFieldValue(LFDoc, fi, values.ToArray(), ti, isInGroup, out rowIndexes);
						Object oldValue = null;
						if (!fieldCollection.TryGetValue(fi.Name, out oldValue))
						{ // field is not assigned in the document;
							SetFieldValue(fieldCollection, fi, fieldValues, rowIndexes);
						}
						else if (fieldCollection.TryGetValue(fi.Name, out oldValue) && oldValue == null)
						{ // an empty field is assigned, set the new field;
							SetFieldValue(fieldCollection, fi, fieldValues, rowIndexes);
						}
					} 
				}
			}
			else if (profile.nCollisionHandling == CollisionHandling.AccumulateOverwrite)
			{	// Overwrite existing fields
				foreach (DictionaryEntry item in profile.ldFields)
				{
					List<string> values = item.Value as List<string>;
					if (values != null && values.Count > 0)
					{
						FieldInfo fi = Field.GetInfo(item.Key as string, session);
						List<int> rowIndexes;
						bool isInGroup = groupFields.ContainsKey(fi.Name);
						Object[] newValues = this.GetFieldValue(LFDoc, fi, values.ToArray(), ti, isInGroup, out rowIndexes);
						Object oldValue = null;
						if (fieldCollection.TryGetValue(fi.Name, out oldValue))
						{   // Field has existing value, do not overwrite it if the newval is NULL or empty
							bool allNULLOrEmptyString = true;
							foreach (var newValue in newValues)
							{
								// A grouped field always counts as having values and is always
								// written. For a plain field, new values of "" and null keep the
								// old value.
								if ((newValue != null && !newValue.Equals(string.Empty)) || isInGroup)
								{
									allNULLOrEmptyString = false;
									break;
								}
							}
							if (!allNULLOrEmptyString)
								SetFieldValue(fieldCollection, fi, newValues, rowIndexes);
						}
						else // The document does not have the field
						{
							SetFieldValue(fieldCollection, fi, newValues, rowIndexes);
						}
					}
				}
			}
			else if (profile.nCollisionHandling == CollisionHandling.AlwaysOverwrite)
			{
				//replace the template if it is set
				fieldCollection = new FieldValueCollection();
				// Starting from an empty collection drops every field the profile does not list. A
				// null value list becomes empty, GetFieldValue returns null, and SetFieldValue
				// writes a null that clears the field.
				foreach (DictionaryEntry item in profile.ldFields)
				{
					List<string> values = item.Value as List<string>;
					if (values == null)
					{
						values = new List<String>();
					}
					FieldInfo fi = Field.GetInfo(item.Key as string, session);
					List<int> rowIndexes;
					bool isInGroup = groupFields.ContainsKey(fi.Name);
					Object[] fieldValue = this.GetFieldValue(LFDoc, fi, values.ToArray(), ti, isInGroup, out rowIndexes);
					SetFieldValue(fieldCollection, fi, fieldValue, rowIndexes);
				}
			}
			try
			{
				if (replaceTemplate)
				{
					// A null profile template is passed as an empty string.
					LFDoc.SetTemplate(profile.strTemplate ?? "", fieldCollection);
					LFDoc.Save();
				}
				else
				{
					LFDoc.SetFieldValues(fieldCollection);
					LFDoc.Save();
				}
			}
			catch (ObnevioRepositoryException)
			{
				// As in CreateDocument, bad values other than the read-only codes are logged and
				// the error is rethrown.
				ICollection<BadFieldValue> badvalues = LFDoc.GetBadFieldValues();
				if (badvalues.Count > 0)
				{
					StringBuilder sb = new StringBuilder(128);
					foreach (BadFieldValue value in badvalues)
					{
						if (value.ErrorCode != 9039 && value.ErrorCode != 9054) //ignore read only field errors 9039 and 9054
						{
							sb.Append(string.Format("{0}:{1}", value.ObjectName, value.Message));
						}
					}
					if (sb.Length > 0)
					{
						LfIALogWrapper.ImportError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorSetFieldValues"), sb.ToString()), string.Empty);
					}
				}
				throw;
			}
		}

		protected void MergeTagData(DocumentInfo LFDoc, Profile profile, Obnevio.ImportAgent.Library.IIATokenSubstituteContext ti)
		{
			if (profile.nCollisionHandling == CollisionHandling.NoMergeOK)
			{
				return;
			}
			//instead of unassigning all the tags and reassigning them, only the following will happen:
			//1.Tags with different values or comments will be updated from what is to be from the profile
			//2.Tags to be in the profile but not in the document will be assigned in the document
			//3.Tags not defined in the profile will remain the way it is

			Session session = LFDoc.Session;
			List<Tuple<TagInfo, string>> tagToBeAssigned = new List<Tuple<TagInfo, string>>();
			// Maps assigned tag names, ignoring case, to their comments. Under AlwaysOverwrite the
			// profile loop removes every tag it mentions, so what remains are tags the profile
			// does not list, and those are unassigned.
			Dictionary<string, string> oldCommentTags = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			foreach (IEntryTag tag in LFDoc.GetAssignedTags())
			{
				// Get the tag definition (assume it's possible)
				EntryTag entryTag = (EntryTag)tag;
				TagInfo lfTagDef = RepositoryAccess.Tag.GetInfo(entryTag.TagId, session);

				oldCommentTags.Add(lfTagDef.Name, entryTag.Comment);
			}
			foreach (DictionaryEntry tagToAssign in profile.ldTags)
			{
				string value = _tokenResolver.Parse(tagToAssign.Value as string, ti);
				TagInfo lfTagDef = RepositoryAccess.Tag.GetInfo(tagToAssign.Key as string, session);
				// See if the tag already exists on the document
				if (oldCommentTags.ContainsKey(lfTagDef.Name))
				{
					// Under AccumulateNoOverwrite, a tag that is already assigned keeps its
					// comment.
					if ((profile.nCollisionHandling == CollisionHandling.AccumulateOverwrite) || (profile.nCollisionHandling == CollisionHandling.AlwaysOverwrite))
					{
						// A culture-sensitive comparison decides whether the comment changed; an
						// equal comment needs no reassignment.
						if (oldCommentTags[lfTagDef.Name].CompareTo(value) == 0)
						{	//delete the tag from dictionary since value stayed the same
							oldCommentTags.Remove(lfTagDef.Name);
						}
						else
						{
							tagToBeAssigned.Add(new Tuple<TagInfo, string>(lfTagDef, value));
							//remove the tag from the dictionary since the dictionary now will only hold
							//the tags that are not refered in the profile file
							oldCommentTags.Remove(lfTagDef.Name);
						}
					}
				}
				else
				{
					//assign new tag
					tagToBeAssigned.Add(new Tuple<TagInfo, string>(lfTagDef, value));
				}
			}
			// Only AlwaysOverwrite removes tags that the profile does not list.
			if (profile.nCollisionHandling == CollisionHandling.AlwaysOverwrite)
			{
				//need to unassign the tags that are not refered in the profile but assigned in the document
				foreach (var pair in oldCommentTags)
				{
					TagInfo lfTagDef = Tag.GetInfo(pair.Key, session);
					LFDoc.UnassignTag(lfTagDef.Id);
				}
			}
			//Now assigning the tags that is to be assigned
			foreach (var pair in tagToBeAssigned)
			{
				// Changed and new tags are assigned after the removals; this method does not call
				// Save itself.
				LFDoc.AssignTag(pair.Item1, pair.Item2);
			}
		}

		// Helper function to avoid appending null values to multi value field
		private Object[] GetMergeMultiValue(Object oldValue, Object[] newValues)
		{
			// If there is no old values, just return the newValue
			if (oldValue == null)
				return newValues;
			// Example: old "a" with new ("b","c") gives ("a","b","c"), and old ("a","b") with new
			// ("c") gives ("a","b","c"). A null old value returns the new array as it is.
			Object[] oldValues = oldValue as Object[];
			if (oldValues == null)
			{
				// Single value field code
				if (newValues == null)
				{
					return new Object[] { oldValue };
				}
				else
				{
					Object[] retVal = new Object[newValues.Length + 1];
					retVal[0] = oldValue;
					Array.Copy(newValues, 0, retVal, 1, newValues.Length);
					return retVal;
				}
			}
			else
			{
				Object[] retVal = new Object[newValues.Length + oldValues.Length];
				Array.Copy(oldValues, 0, retVal, 0, oldValues.Length);
				Array.Copy(newValues, 0, retVal, oldValues.Length, newValues.Length);
				return retVal;
			}
		}

		/// <summary>
		/// Converts the profile's value strings for one field into repository values. Each string
		/// is token-resolved, checked against the field length, and converted for date and time
		/// fields; multi-value tokens can expand into several values. For grouped fields, empty or
		/// unparseable values are dropped and rowIndexes records the 1-based row of each kept
		/// value. Returns null when no strings are given.
		/// </summary>
		protected Object[] GetFieldValue(DocumentInfo LFDoc, FieldInfo LFField, string[] strValues, IIATokenSubstituteContext ti, bool isInGroup, out List<int> rowIndexes)
		{
			rowIndexes = new List<int>();
			if (strValues.Length == 0)
			{
				return null;
			}
			List<Object> fieldValues = new List<Object>(strValues.Length);
			for (int i = 0; i < strValues.Length; i++)
			{
				Object value;
				if (LFField.FieldType == RepositoryAccess.FieldType.String)
				{
					// For string fields, a result that is neither a string nor a multi-value
					// result is redone with Parse to get text, and null text becomes "".
					value = _tokenResolver.ParseFieldValue(strValues[i], ti);
					if (!(value is string) && !(value is MultipleTokenValueModel))
					{
						value = _tokenResolver.Parse(strValues[i], ti) ?? "";
					}
				}
				else
				{
					value = _tokenResolver.ParseFieldValue(strValues[i], ti);
				}

				// If token is not replaced, the return value is either null or empty string.
				if (value == null && isInGroup)
					continue;

				if (value is string)
				{
					string strValue = (string)value;
					if (isInGroup && string.IsNullOrEmpty(strValue))
						continue;
					// Example: a 10-character field given a 12-character value keeps the first 10
					// characters with a warning when truncation is enabled, and throws otherwise.
					// The message names the document only when one is given.
					if (LFField.FieldType == RepositoryAccess.FieldType.String && LFField.Length > 0 && LFField.Length < strValue.Length)
					{
						if (_settingProvider.GetSettings().bTruncateLongValues)
						{
							string truncatedValue = strValue.Substring(0, LFField.Length);
							if (LFDoc != null)
							{
								LfIALogWrapper.FieldValueError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("WarningFieldTruncated"), _profile.ProfileName, _file.Name, LFDoc.Name, LFDoc.Id, LFField.Name, strValue, truncatedValue));
							}
							else
							{
								LfIALogWrapper.FieldValueError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("WarningFieldTruncatedWithoutLFDoc"), _profile.ProfileName, _file.Name, LFField.Name, strValue, truncatedValue));
							}
							value = truncatedValue;
						}
						else
						{
							if (LFDoc != null)
							{
								throw new Exception(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorFieldTruncated"), _profile.ProfileName, _file.Name, LFDoc.Name, LFDoc.Id, LFField.Name, strValue));
							}
							else
							{
								throw new Exception(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorFieldTruncatedWithoutLFDoc"), _profile.ProfileName, _file.Name, LFField.Name, strValue));
							}
						}
					}
					else if (LFField.FieldType == RepositoryAccess.FieldType.Date || LFField.FieldType == RepositoryAccess.FieldType.DateTime)
					{
						// Dates are parsed with the current culture. A failed parse leaves the
						// text for an ungrouped field and drops the row for a grouped one.
						if (DateTime.TryParse(strValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date))
						{
							value = date;
						}
						else
							if (isInGroup)
							continue;
					}
					else if (LFField.FieldType == RepositoryAccess.FieldType.Time)
					{
						// Only the time of day is kept; the date part of the parsed value is
						// discarded.
						if (DateTime.TryParse(strValue, out DateTime time))
						{

							value = new RepositoryAccess.Common.TimeOfDay(time.Hour, time.Minute, time.Second);
						}
						else
							if (isInGroup)
							continue;
					}
				}
				else if (value is DateTime)
				{
					// A DateTime from a token is reduced to the time of day for Time fields and
					// kept whole otherwise.
					DateTime dateTimeValue = (DateTime)value;
					if (LFField.FieldType == RepositoryAccess.FieldType.Time)
					{

						value = new RepositoryAccess.Common.TimeOfDay(dateTimeValue.Hour, dateTimeValue.Minute, dateTimeValue.Second);
					}
				}

				if (value is MultipleTokenValueModel)
				{
					var multipleTokenValue = value as MultipleTokenValueModel;
					//remove the %() format notation in the method
					if (LFField.IsMultiValue && ContainTokenOnly(strValues[i]))
					{
						// Expansion applies only to a multi-valued field whose string is exactly
						// one "%(...)" token; otherwise the token's default string is used as a
						// single value.
						var newValues = multipleTokenValue.Values;
						if (newValues != null && newValues.Length > 1)
						{
							for (int j = 0; j < newValues.Length; j++)
							{
								var item = newValues[j];
								item = item.Trim();
								if (isInGroup)
								{
									if (String.IsNullOrEmpty(item))
									{
										continue;
									}
									// Row numbers for expanded values are i+j+1, so the first
									// string (i 0) expanding to "a" and "b" gives rows 1 and 2.
									rowIndexes.Add(i + j + 1);
								}
								newValues[j] = item;
							}
						}
						fieldValues.AddRange(newValues);

					}
					else
					{
						if (isInGroup && string.IsNullOrEmpty(multipleTokenValue.DefaultString))
						{
							continue;
						}
						fieldValues.Add(multipleTokenValue.DefaultString);
						if (isInGroup)
						{
							rowIndexes.Add(i + 1);
						}
					}
				}
				else
				{
					fieldValues.Add(value);
					if (isInGroup)
					{
						// Example: strings "x", "" and "z" for a grouped field give the values "x"
						// and "z" with rows 1 and 3.
						rowIndexes.Add(i + 1);
					}
				}
			}
			return fieldValues.ToArray();
		}
		/// <summary>
		/// Same conversion as the grouped overload, but without group filtering or row numbers.
		/// Unparseable dates and times stay as text and empty strings are kept; ReplaceFieldToken
		/// calls it with no document.
		/// </summary>
		protected Object[] GetFieldValue(DocumentInfo LFDoc, FieldInfo LFField, string[] strValues, IIATokenSubstituteContext ti)
		{
			if (strValues.Length == 0)
			{
				return null;
			}
			List<Object> fieldValues = new List<Object>(strValues.Length);
			for (int i = 0; i < strValues.Length; i++)
			{
				Object value;
				if (LFField.FieldType == RepositoryAccess.FieldType.String)
				{
					value = _tokenResolver.ParseFieldValue(strValues[i], ti);
					if (!(value is string) && !(value is MultipleTokenValueModel))
					{
						value = _tokenResolver.Parse(strValues[i], ti) ?? "";
					}
				}
				else
				{
					value = _tokenResolver.ParseFieldValue(strValues[i], ti);
				}

				if (value is string)
				{
					string strValue = (string)value;
					if (LFField.FieldType == RepositoryAccess.FieldType.String && LFField.Length > 0 && LFField.Length < strValue.Length)
					{
						if (_settingProvider.GetSettings().bTruncateLongValues)
						{
							string truncatedValue = strValue.Substring(0, LFField.Length);
							if (LFDoc != null)
							{
								LfIALogWrapper.FieldValueError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("WarningFieldTruncated"), _profile.ProfileName, _file.Name, LFDoc.Name, LFDoc.Id, LFField.Name, strValue, truncatedValue));
							}
							else
							{
								LfIALogWrapper.FieldValueError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("WarningFieldTruncatedWithoutLFDoc"), _profile.ProfileName, _file.Name, LFField.Name, strValue, truncatedValue));
							}
							value = truncatedValue;
						}
						else
						{
							if (LFDoc != null)
							{
								throw new Exception(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorFieldTruncated"), _profile.ProfileName, _file.Name, LFDoc.Name, LFDoc.Id, LFField.Name, strValue));
							}
							else
							{
								throw new Exception(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorFieldTruncatedWithoutLFDoc"), _profile.ProfileName, _file.Name, LFField.Name, strValue));
							}
						}
					}
					else if (LFField.FieldType == RepositoryAccess.FieldType.Date || LFField.FieldType==RepositoryAccess.FieldType.DateTime)
					{
						if (DateTime.TryParse(strValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date))
						{
							value = date;
						}
					}
					else if (LFField.FieldType == RepositoryAccess.FieldType.Time)
					{
						if (DateTime.TryParse(strValue, out DateTime time))
						{

							value = new RepositoryAccess.Common.TimeOfDay(time.Hour, time.Minute, time.Second);
						}
					}
				}
				else if (value is DateTime)
				{
					DateTime dateTimeValue = (DateTime)value;
					if (LFField.FieldType == RepositoryAccess.FieldType.Time)
					{

						value = new RepositoryAccess.Common.TimeOfDay(dateTimeValue.Hour, dateTimeValue.Minute, dateTimeValue.Second);
					}
				}

				if (value is MultipleTokenValueModel)
				{
					var multipleTokenValue = value as MultipleTokenValueModel;
					//remove the %() format notation in the method
					if (LFField.IsMultiValue && ContainTokenOnly(strValues[i]))
					{
						var newValues = multipleTokenValue.Values;
						if (newValues != null && newValues.Length > 1)
						{
							for (int j = 0; j < newValues.Length; j++)
							{
								var item = newValues[j];
								item = item.Trim();
								newValues[j] = item;
							}
						}
						fieldValues.AddRange(newValues);
					}
					else
					{
						fieldValues.Add(multipleTokenValue.DefaultString);
					}
				}
				else
				{
					fieldValues.Add(value);
				}
			}
			return fieldValues.ToArray();
		}

		/// <summary>
		/// check multi value tokens only
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		private bool ContainTokenOnly(string input)
		{
			// True for "%(Tok)" and false for "x %(Tok)". Only both ends are checked, so "%(A)
			// %(B)" also counts.
			return input.StartsWith("%(") && input.EndsWith(")");
		}

		/// <summary>
		/// Writes converted values into the collection. A multi-value field with row numbers is a
		/// group column: empty values set it to an empty string, otherwise the values and rows are
		/// set together. Other fields are removed and re-added: no values give null, one value is
		/// stored as is, and several are appended for a multi-value field while a single-value
		/// field keeps only the first.
		/// </summary>
		protected void SetFieldValue(FieldValueCollection LFFieldData, FieldInfo field, Object[] values, List<int> rowIndexes)
		{
			if (field.IsMultiValue && rowIndexes.Count > 0)
			{
				//clear the whole fields in a group
				if (values == null || values.Length == 0)
				{
					LFFieldData[field.Name] = string.Empty;
				}
				else
				{
					LFFieldData[field.Name] = values;
					LFFieldData.SetFieldRowNumbers(field.Name, rowIndexes);
				}

				return;
			}
			LFFieldData.Remove(field.Name);
			// A non-grouped field with no profile values reaches this point with null, which
			// clears the field.
			if (values == null || values.Length == 0)
			{
				LFFieldData.Add(field.Name, null);
			}
			else if (values.Length == 1)
			{
				LFFieldData.Add(field.Name, values[0]);
			}
			else
			{
				if (field.IsMultiValue)
				{
					LFFieldData.AppendValues(field.Name, values);
				}
				else
				{
					LFFieldData.Add(field.Name, values[0]);
				}
			}
		}

		/// <summary>
		/// Compares field values, treating a scalar and a one-element array as equal and comparing
		/// arrays element by element. Examples: "a" and ("a") are equal, ("a","b") and ("a","b")
		/// are equal, ("a") and ("a","b") differ, and null and "a" differ.
		/// </summary>
		private bool CompareFieldValue(Object value1, Object value2)
		{
			if (value1 == null && value2 == null)
			{
				return true;
			}
			Object[] valueArray1 = value1 as Object[];
			Object[] valueArray2 = value2 as Object[];
			// if one is not multiple value
			if (valueArray1 == null)
			{
				if (valueArray2 == null)
				{
					if (value1 == null)
						return value2.Equals(value1);
					else
						return value1.Equals(value2);
				}
				else if (valueArray2.Length == 1)
				{
					return CompareFieldValue(value1, valueArray2[0]);
				}
				return false;
			}
			else if (valueArray2 == null)
			{
				if (valueArray1.Length == 1)
				{
					return CompareFieldValue(valueArray1[0], value2);
				}
				return false;
			}
			if (valueArray2.Length != valueArray1.Length)
			{
				return false;
			}
			for (int i = 0; i < valueArray1.Length; i++)
			{
				if (!CompareFieldValue(valueArray1[i], valueArray2[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Token-parses a configured directory and makes it absolute. UNC and drive-letter paths
		/// are returned as they are, and other paths are appended to the monitored directory.
		/// Example: monitored "C:\In" and "Done" give "C:\In\Done".
		/// </summary>
		private string ParseDirectory(string rawDir, string username = null)
		{
			// We need to do this for tokens not recognized to be (non-substituted as string)
			string strDir = _tokenResolver.Parse(rawDir, _tokenSubstituteContext);
			// Doubled backslashes collapse to one, but a leading "\\" is kept for UNC paths, so
			// "\\srv\\share" becomes "\\srv\share".
			strDir = (strDir.StartsWith(@"\\") ? @"\" : "") + strDir.Replace(@"\\", @"\");
			// With no monitored directory or an empty result, the value is returned unchanged and
			// may stay relative.
			if (_profile.strMonitoredDirectory == "" || strDir == "")
				return strDir;
			if (strDir.Length >= 2)
			{
				if ((strDir.Substring(0, 2) == "\\\\") || (Char.IsLetter(strDir[0]) && strDir[1] == ':'))
					return strDir;
			}
			string ret = _profile.strMonitoredDirectory;
			// A separator is added only when neither side supplies one, so "C:\In\" plus "Done"
			// gives "C:\In\Done".
			if (_profile.strMonitoredDirectory[_profile.strMonitoredDirectory.Length - 1] != '\\' && strDir[0] != '\\')
			{
				ret += "\\";
			}
			ret += strDir;
			return ret;
		}
		/// <summary>
		/// Only turns version control on. A document already under version control, or a false
		/// newVersion, is left as it is.
		/// </summary>
		public void CheckEntryVersionControl(DocumentInfo lfDoc, bool newVersion)
		{
			if ((newVersion) && (!lfDoc.IsUnderVersionControl))
				lfDoc.PutUnderVersionControl();
		}

		/// <summary>
		/// Replaces the document's pages with the PDF's content, using extractor options from the
		/// profile, and can then OCR pages that have no text. OCR runs only when pages are
		/// generated, fast text is on and OCR of images is on. It uses either one DCC job for the
		/// whole entry or page-by-page OcrPage, and OCR errors are logged rather than thrown.
		/// </summary>
		public void ImportPDFFile(ExecutionContext context, DocumentInfo LFDoc, LongFileInfo fi, Profile profile)
		{
			// This method uses PdfExtractor to import the PDF into Obnevio.
			// Adds all pages of the pdf file to ObneVio.

			// Since this is a multiple import, we need to automatically 
			// delete all the page incase there are pages in it from before
			if (LFDoc.PageCount > 0)
			{
				LFDoc.DeletePages(LFDoc.AllPages);
			}

			PdfExtractor PDFLFExtractor = new PdfExtractor("00000000-0000-0000-0000-000000000000");

			// Without generated pages, the electronic document is always imported and annotations
			// never are; with generated pages, the profile decides both.
			PDFLFExtractor.ImportPages = true;
			PDFLFExtractor.ImportImages = _profile.bGeneratePDFPages;
			PDFLFExtractor.ImportEdoc = (_profile.bGeneratePDFPages) ? _profile.bKeepOriginalPDF : true;
			PDFLFExtractor.ImportAnnotations = (_profile.bGeneratePDFPages) ? _profile.bPreseverPDFAnnotation : false;
			// Text is imported when fast text is on; when pages are generated, only if native text
			// is not ignored.
			PDFLFExtractor.ImportText = profile.bFastGenerateText && (_profile.bGeneratePDFPages ? !profile.bIgnoreNativeText : true);
			UserAttributeSettings userAttrSettings = new UserAttributeSettings(LFDoc.Session);
			// A custom DPI sets the image resolution and also turns off direct image extraction.
			if (_profile.bUseCustomDPI)
			{
				PDFLFExtractor.ImageResolution = _profile.nPDFImageDPI;
				PDFLFExtractor.UseDirectImageExtraction = false;
			}

			// A user attribute on the session adds annotations to the optimized PDF content.
			if (UserAttributesUtil.GetBurnPdfAnnotationAttr(LFDoc.Session))
			{
				PDFLFExtractor.PDFContent = PdfExtractor.PDFContentType.Optimized | PdfExtractor.PDFContentType.Annotations;
			}
			else
			{
				PDFLFExtractor.PDFContent = PdfExtractor.PDFContentType.Optimized; 
			}


			// An unknown page type throws before anything is imported. Grayscale and color take
			// their JPEG quality from the standard and high-quality user attributes.
			switch (_profile.nGeneratePageType)
			{
				case 1 /* test_BLACK_WHITE */:
					PDFLFExtractor.MonochromeImages = true;
					break;
				case 2 /* test_GRAYSCALE */:
					PDFLFExtractor.MonochromeImages = false;
					PDFLFExtractor.RecompressImages = true;
					PDFLFExtractor.JpegQualityLevel = userAttrSettings.StandardColorDocument;
					break;
				case 3 /*test_COLOR */:
					PDFLFExtractor.MonochromeImages = false;
					PDFLFExtractor.RecompressImages = true;
					PDFLFExtractor.JpegQualityLevel = userAttrSettings.HighQualityColorDocument;
					break;
				default:
					throw new NotSupportedException(string.Format("Invalid GeneratePageType: {0}", _profile.nGeneratePageType));
			}

			//extract and import the content of the pdf file
			PDFLFExtractor.ImportPDFFile(LongPath.GetLongPath(fi.FullName), LFDoc);

			if (_profile.bGeneratePDFPages && _profile.bFastGenerateText && _profile.bOCRImages)
			{
				if (_settingProvider.GetSettings().UseDccOcr == true)
				{
					bool needOcr = false;
					// One page without text is enough to send the whole entry to the DCC job.
					foreach (PageInfo page in LFDoc.GetPageInfos())
					{
						if (!page.HasText)
						{
							needOcr = true;
							break;
						}
					}
					if (needOcr)
					{
						try
						{
							DCCOcrSettings ocrSettings = _settingProvider.GetSettings().DccOcrSettings;
							// The profile's OCR settings replace the global ones unless the
							// profile uses defaults with no language set.
							if (UseProfileOcrSettings())
							{
								// Override OCR settings from profile
								ocrSettings = GetProfileDCCOcrSettings();
							}
							DCCOcrJobManager jobObj = DCCOcrJobManager.GetInstance(_settingProvider, ocrSettings, profile.m_strProfileName);
							jobObj.OcrEntry(LFDoc.Session, LFDoc.Id, true);
						}
						catch (Exception e)
						{
							LfIALogWrapper.OCRError(string.Format(Library.Resources.ResMan.GetString("ErrorOCRFile"), fi.FullName, e.Message), e.StackTrace);
						}
					}
				}
				else
				{
					try
					{
						// An error on one page is caught outside the loop, so the remaining pages
						// are not processed.
						foreach (PageInfo page in LFDoc.GetPageInfos())
						{
							//Only OCR pages whose text is not available.
							//Use HasText for checking if the image has text before OCR
							PageInfo pageInfo = page as PageInfo;
							if (!pageInfo.HasText)
							{
								OcrPage(context, pageInfo, LFDoc.Name);
							}
						}
					}
					catch (Exception e)
					{
						LfIALogWrapper.OCRError(string.Format(Obnevio.ImportAgent.Library.Resource.ErrorOCRFile, LFDoc.Name, e.Message), e.StackTrace);
					}
				}
			}
		}

		/// <summary>
		/// OCRs one page image. It copies the raw bitmap to a temporary file, runs OCRImage, writes
		/// the text into the page, and writes the word locations, through the returned transform
		/// when there is one. Pages without an image are skipped, and the temporary files are
		/// deleted at the end.
		/// </summary>
		public void OcrPage(ExecutionContext context, PageInfo page, string docName)
		{
			if (!page.HasImage)
			{
				return;
			}
			string strImageFile = LongPath.GetTempFileName();
			using (FileStream fs = LongFile.Create(strImageFile))
			{
				using (Stream imageStream = page.ReadPagePart(PagePart.Image, LocationDataFormat.RawBitmap))
				{
					// The image is copied in 262144-byte chunks until Read returns 0.
					byte[] buffer = new byte[bufferMaxSize];
					for (; ; )
					{
						int result = imageStream.Read(buffer, 0, buffer.Length);
						if (result == 0)
						{
							break;
						}
						fs.Write(buffer, 0, result);
					}
				}
			}

			// Do the actual OCR
			String strTextFile = "";
			String strLocFile = "";

			try
			{
				ILocationTransform transform = null;
				try
				{
					// OCR failures are logged here; the page text is left untouched when no text
					// file name came back.
					transform = OCRImage(context, _settingProvider.GetSettings(), strImageFile, ref strTextFile, ref strLocFile);
				}
				catch (Exception e)
				{
					LfIALogWrapper.OCRError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ErrorOCRFile"), _file.FullName, e.Message), e.StackTrace);
				}
				// Both word-location parts are cleared before the new text is written, so old
				// locations are not left alongside new text.
				if (!String.IsNullOrEmpty(strTextFile))
				{
					// Import the OCR text
					page.ClearPagePart(PagePart.WordLocationsTable);
					page.ClearPagePart(PagePart.WordLocationsRaw);
					using (TextWriter textWriter = page.WriteTextPagePart())
					{
						if (LongFile.Exists(strTextFile))
						{
							using (StreamReader textReader = LongFile.OpenText(strTextFile))
							{
								char[] buffer = new char[bufferMaxSize];
								while (!textReader.EndOfStream)
								{
									int n = textReader.Read(buffer, 0, buffer.Length);
									if (n > 0)
									{
										textWriter.Write(buffer, 0, n);
									}
								}
							}
						}
					}
					// Import the location data
					if (!String.IsNullOrEmpty(strLocFile))
					{
						if (LongFile.Exists(strLocFile))
						{
							using (FileStream fsLoc = LongFile.OpenRead(strLocFile))
							{
								try
								{
									long lFileLength = fsLoc.Length;	// bytes of the file;
									// Each 8-byte record holds left, top, width and height as
									// little-endian 16-bit values; for example, the bytes 0x10 and
									// 0x01 give 16 + 1×256 = 272. The writer is sized with the
									// file length in bytes.
									using (RepositoryAccess.WordLocationsWriter writer = page.WriteLocationsPagePart((int)lFileLength))
									{
										byte[] buf = new byte[8];
										if (transform == null)
										{
											for (long i = 0; i < lFileLength; i += 8)
											{
												fsLoc.Read(buf, 0, 8);
												int left = buf[0] + buf[1] * 256;
												int top = buf[2] + buf[3] * 256;
												int width = buf[4] + buf[5] * 256;
												int height = buf[6] + buf[7] * 256;
												RepositoryAccess.Common.LfRectangle rect = new RepositoryAccess.Common.LfRectangle(left, top, width, height);
												writer.Write(rect);
											}
										}
										else
										{
											// With a transform, each rectangle goes through
											// ReverseTransform, and width and height come from
											// Right−Left and Bottom−Top.
											for (long i = 0; i < lFileLength; i += 8)
											{
												fsLoc.Read(buf, 0, 8);
												int left = buf[0] + buf[1] * 256;
												int top = buf[2] + buf[3] * 256;
												int width = buf[4] + buf[5] * 256;
												int height = buf[6] + buf[7] * 256;
												IARectangle orgRec = new IARectangle(left, top, width, height);
												IARectangle transformRec = transform.ReverseTransform(orgRec);
												RepositoryAccess.Common.LfRectangle rect = new RepositoryAccess.Common.LfRectangle(transformRec.Left, transformRec.Top, transformRec.Right - transformRec.Left, transformRec.Bottom - transformRec.Top);
												writer.Write(rect);
											}
										}
									}
								}
								catch (System.IO.EndOfStreamException)
								{
									//If an EndOfStreamException is encountered, stop trying to import the location data;
								}
							}
						}
					}
				}
			}
			finally
			{
				// Delete temporary files generated by OCR process;
				if (!String.IsNullOrEmpty(strImageFile))
				{
					DeleteTempFile(strImageFile);
				}
				if (strLocFile != null && strLocFile != "")
				{
					DeleteTempFile(strLocFile);
				}
				if (strTextFile != null && strTextFile != "")
				{
					DeleteTempFile(strTextFile);
				}
			}
		}

		/// <summary>
		/// Profile settings apply unless the language is empty and the use-default flag is set, so
		/// a language set on its own selects them.
		/// </summary>
		protected bool UseProfileOcrSettings()
		{
			return !(_profile.strOcrLanguage == "" && _profile.bOcrUseDefaultSettings == true);
		}

		/// <summary>
		/// Call the DCC Ocr engine and get the text and location files
		/// </summary>
		/// <param name="strImageFile"></param>
		/// <param name="strTextFile"></param>
		/// <param name="strLocFile"></param>
		/// <returns></returns>
		public ILocationTransform OCRImage(ExecutionContext context, Obnevio.ImportAgent.Library.Settings settings, string strImageFile, ref string strTextFile, ref string strLocFile)
		{
			ILocationTransform retVal = null;
			// Make an image enhancement first.
			string strPreOCRImage = LongPath.GetTempFileName();
			string strImageToOCR = strImageFile;
			DCCOcrSettings ocrSettings = settings.DccOcrSettings;
			bool performImageEnhancement = false;
			// Profile settings supply both the enhancement switch and the OCR settings; otherwise
			// both come from the global settings. The ImportModifiedImage check reads the global
			// settings in either case.
			if (UseProfileOcrSettings())
			{
				// Apply OCR settings defined in the profile
				performImageEnhancement = _profile.bOcrPerformImageEnhancement;
				ocrSettings = GetProfileDCCOcrSettings();
			}
			else
				performImageEnhancement = settings.DccOcrSettings.Ocr_PerformImageEnhancement;
			try
			{
				if (performImageEnhancement)
				{
					// With ImportModifiedImage, the source image file is cleaned in place and then
					// OCRed. Otherwise the cleaned copy goes to a separate temporary file, which
					// is OCRed and deleted afterwards. The returned transform is passed back to
					// OcrPage.
					if (settings.DccOcrSettings.ImportModifiedImage)
						retVal = context.CleanUpImage(ocrSettings, strImageFile, strImageFile);
					else
					{
						retVal = context.CleanUpImage(ocrSettings, strImageFile, strPreOCRImage);
						strImageToOCR = strPreOCRImage;
					}
				}
			}
			catch (Exception e)
			{
				// If an error happens, log it and move on.
				// Image Processing will attempt to return a blank image, and may throw other errors when an image is unrecognized.
				LfIALogWrapper.ImageProcessError(string.Format(Obnevio.ImportAgent.Library.Resources.ResMan.GetString("ERROR_IMAGE_ENHANCEMENT"), _file.FullName, e.Message), e.StackTrace);
			}
			// Up to four attempts are made, 10 seconds apart, and files from a failed attempt are
			// deleted. A timeout stops retrying without throwing, while the fourth failure is
			// rethrown.
			int nTries = 4;
			try
			{
				while (true)
				{
					try
					{
						context.OcrImage(ocrSettings, strImageToOCR, out strTextFile, out strLocFile);
						// If we reach here, no exceptions were thrown. Hurry up and get out of the loop
						break;
					}
					catch (Exception e)
					{
						if (strTextFile != "")
							DeleteTempFile(strTextFile);
						if (strLocFile != "")
							DeleteTempFile(strLocFile);
						nTries--;
						if (nTries == 0)
						{
							// No retries remaining. Throw and let the upper level handle it.
							throw;
						}
						if (e is System.TimeoutException)
						{
							// If we've timed out, stop retrying.
							break;
						}
						else
						{   // if not a timeout exception, wait and try again.
							System.Threading.Thread.Sleep(10000);
							continue;
						}
					}
				}
			}
			finally
			{
				// Delete temporary files generated by OCR process;
				if (!String.IsNullOrEmpty(strPreOCRImage))
				{
					DeleteTempFile(strPreOCRImage);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Builds OCR settings from the profile; int.Parse throws if strOcrOptimization is not an
		/// integer.
		/// </summary>
		public DCCOcrSettings GetProfileDCCOcrSettings()
		{
			return new DCCOcrSettings()
			{
				Ocr_Decolumnize = _profile.bOcrDecolumnize,
				Ocr_Deskew = _profile.bOcrDeskew,
				Ocr_Despeckle = _profile.bOcrDespeckle,
				Ocr_HorizLineRemoval = _profile.bOcrHorizLineRemoval,
				Ocr_Language = _profile.strOcrLanguage,
				Ocr_Optimization = int.Parse(_profile.strOcrOptimization),
				Ocr_PerformImageEnhancement = _profile.bOcrPerformImageEnhancement,
				Ocr_RotateImage = _profile.bOcrRotateImage,
				Ocr_RotationType = _profile.iOcrRotationType,
				Ocr_SpeckleSize = _profile.iOcrSpeckleSize,
				Ocr_VertLineRemoval = _profile.bOcrVertLineRemoval,

				// ALWAYS use configured _settings for the following settings.
				Ocr_LineRemovalCharProtection = _settingProvider.GetSettings().DccOcrSettings.Ocr_LineRemovalCharProtection,
				ImportModifiedImage = _settingProvider.GetSettings().DccOcrSettings.ImportModifiedImage,
				PortNumber = _settingProvider.GetSettings().DccOcrSettings.PortNumber,
				SchedulerName = _settingProvider.GetSettings().DccOcrSettings.SchedulerName
			};
		}

		/// <summary>
		/// Missing files and delete errors are ignored.
		/// </summary>
		public void DeleteTempFile(string path)
		{
			try
			{
				if (LongFile.Exists(path))
				{
					LongFile.Delete(path);
				}
			}
			catch
			{
			}
		}
		#endregion
	}
}
