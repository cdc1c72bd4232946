namespace Obnevio.ImportAgent.Logging
{
	/// <summary>
	/// These values are both the Id in each [Event] attribute and the first argument to WriteEvent,
	/// so the two must stay in step. Each value must be unique within the source. Changing a value
	/// changes the id that consumers see and filter on.
	/// </summary>
	internal class EventIds
	{
		/// <summary>
		/// Event Log: Service Startup
		/// </summary>
		public const int ServiceStartUp = 1;
		/// <summary>
		/// Event Log: License Error
		/// </summary>
		public const int LicenseError = 2;
		/// <summary>
		/// Event Log: Service Stop
		/// </summary>
		public const int ServiceStop = 3;
		/// <summary>
		/// Event Log: Login Succession
		/// </summary>
		public const int SessionLogin = 4;
		/// <summary>
		/// Event Log: Log Out
		/// </summary>
		public const int SessionLogOut = 5;
		/// <summary>
		/// Event Log: Login Error
		/// </summary>
		public const int SessionError = 6;
		/// <summary>
		/// Event Log: Import Succeeded
		/// </summary>
		public const int ImportResult = 7;
		/// <summary>
		/// Event Log: Import Error
		/// </summary>
		public const int ImportError = 8;
		/// <summary>
		/// Event Log: Profile Execution Error
		/// </summary>
		public const int ProfileExecuteError = 9;
		/// <summary>
		/// Event Log: Token Resolve Error
		/// </summary>
		public const int TokenResolveError = 10;
		/// <summary>
		/// Event Log: Field Value Error
		/// </summary>
		public const int FieldValueError = 11;
		/// <summary>
		/// Event Log: Parse PDF Page Content Error
		/// </summary>
		public const int PdfExtractError = 12;
		/// <summary>
		/// Event Log: Batch Entry Indexing Error
		/// </summary>
		public const int IndexError = 13;
		/// <summary>
		/// Event Code: Move Document Error
		/// </summary>
		public const int MoveError = 14;
		/// <summary>
		/// Event Code: Delete Original Document Error
		/// </summary>
		public const int DeleteError = 15;
		/// <summary>
		/// Event Log: Image Processing Error
		/// </summary>
		public const int ImageProcessError = 16;
		/// <summary>
		/// Event Log: OCR Succeeded
		/// </summary>
		public const int OCRResult = 17;
		/// <summary>
		/// Event Log: OCR Error
		/// </summary>
		public const int OCRError = 18;

		/// <summary>
		/// Event Code: Default Configuration Customize Error
		/// </summary>
		public const int DCCError = 19;
		/// <summary>
		/// Event Log: Default Configuration Customize Warning
		/// </summary>
		public const int DCCWarning = 20;
		/// <summary>
		/// Event Log: Setting loaded
		/// </summary>
		public const int SettingsLoad = 21;
		/// <summary>
		/// Event Log: Setting Error
		/// </summary>
		public const int SettingsError = 22;
		/// <summary>
		/// Event Log: Locale Setting Error
		/// </summary>
		public const int LocaleSettingError = 23;
		/// <summary>
		/// Event Log: Profile Error
		/// </summary>
		public const int ProfileError = 24;
		/// <summary>
		/// Event Log: Migration complete
		/// </summary>
		public const int MigrateComplete = 25;
		/// <summary>
		/// Event Log: Migration Error
		/// </summary>
		public const int MigrateError = 26;
		/// <summary>
		/// Event Log: Xml Profile Import Result
		/// </summary>
		public const int XmlImportResult = 27;
		/// <summary>
		/// Event Log: Error importing Xml Profile
		/// </summary>
		public const int XmlImportError = 28;
		/// <summary>
		/// Event Log: Xml Profile Import Warning
		/// </summary>
		public const int XmlImportWarning = 29;
		/// <summary>
		/// Event Log: Service Continue
		/// </summary>
		public const int ServiceContinue = 30;
		/// <summary>
		/// Event Log: Service Paused
		/// </summary>
		public const int ServicePaused = 31;

	}
}
