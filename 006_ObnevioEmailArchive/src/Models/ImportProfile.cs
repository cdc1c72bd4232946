namespace Obnevio.EmailArchive.Models
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Serializable class for EmailArchive Profile file.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Profile", IsNullable = false)]
    public sealed class ImportProfile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportProfile"/> class.
        /// </summary>
        public ImportProfile()
        {
            // Every profile created in code or read by XmlSerializer starts with SchemaVersion
            // "1.1". An XML file that carries its own SchemaVersion attribute overwrites this
            // value when it is read.
            this.SchemaVersion = "1.1";
            // Every child settings object and list is created here so that a profile missing any
            // of these elements still has non-null members after it is read.
            this.RuleDef = new EARuleDef();
            this.EmailServerSettings = new EmailServerSettingsDef();
            this.ImapServerSettings = new ImapServerSettingsDef();
            this.RepositorySettings = new RepositorySettingsDef();
            this.DocumentSettings = new DocSettingsDef();
            this.AttachmentSettings = new AttachmentSettingsDef();
            // FieldSettings and TagsSettings start empty, so a profile without Fields or Tags
            // elements reads back as zero entries rather than null.
            this.FieldSettings = new List<FieldSettingsDef>();
            this.TagsSettings = new List<TagSettingsDef>();
            // ImportSettingsDef sets its own non-zero defaults in its constructor, so a profile
            // without ImportSettings still gets text extraction and the PDF defaults set there.
            this.ImportSettings = new ImportSettingsDef();
        }

        /// <summary>
        /// Gets or sets the schema version number of the email import client.
        /// </summary>
        /// <value>
        /// The schema version number.
        /// </value>
        [XmlAttribute(AttributeName = "SchemaVersion")]
        public string? SchemaVersion { get; set; }

        /// <summary>
        /// Gets or sets the UID of the import profile file.
        /// </summary>
        /// <value>
        /// The UID.
        /// </value>
        [XmlAttribute(AttributeName = "UID")]
        public string? UID { get; set; }

        /// <summary>
        /// Gets or sets the ID of the client profile.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        [XmlAttribute(AttributeName = "ID")]
        public string? ID { get; set; }

        /// <summary>
        /// Gets or sets the fill path of the profile file.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        [XmlIgnore]
        public string? Path { get; set; }

        /// <summary>
        /// Gets or sets the email address of the client profile.
        /// </summary>
        /// <value>
        /// The email address.
        /// </value>
        [XmlAttribute(AttributeName = "Address")]
        public string? Address { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the client profile is disabled.
        /// </summary>
        /// <value>
        ///  <c>true</c> if this instance is disabled; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "Disabled")]
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets or sets the rules in the client profile.
        /// </summary>
        /// <value>
        /// The rules.
        /// </value>
        [XmlElement(ElementName = "RuleDef")]
        public EARuleDef RuleDef { get; set; }

        /// <summary>
        /// Gets or sets the email server settings in the client profile.
        /// </summary>
        /// <value>
        /// The email server settings.
        /// </value>
        [XmlElement(ElementName = "EmailServerSettings")]
        public EmailServerSettingsDef EmailServerSettings { get; set; }

        /// <summary>
        /// Gets or sets the imap server settings in the client profile.
        /// </summary>
        /// <value>
        /// The imap server settings.
        /// </value>
        [XmlElement(ElementName = "ImapServerSettings")]
        public ImapServerSettingsDef ImapServerSettings { get; set; }

        /// <summary>
        /// Returns a value indicating whether the email server settings protocol is for IMAP protocol.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if EmailServerSettings.Protocol matches EmailProtocol.IMAP; otherwise, <c>false</c>.
        /// </returns>
        public bool ShouldSerializeImapServerSettings()
        {
            // XmlSerializer calls this ShouldSerialize method by naming convention. The
            // ImapServerSettings element is therefore written only when the protocol is IMAP; for
            // SMTP profiles the element is left out of the file. When such a file is read back,
            // the IMAP settings hold the constructor defaults.
            return this.EmailServerSettings != null && this.EmailServerSettings.Protocol == EmailProtocol.IMAP;
        }

        /// <summary>
        /// Gets or sets the repository settings in the client profile.
        /// </summary>
        /// <value>
        /// The repository settings.
        /// </value>
        [XmlElement(ElementName = "RepositorySettings")]
        public RepositorySettingsDef RepositorySettings { get; set; }

        /// <summary>
        /// Gets or sets the cloud repository settings award by OAuth client.  These settings are not serialized because they may contain sensitive information like API key.
        /// </summary>
        /// <value>
        /// The serializable cloud repository settings.
        /// </value>
        [XmlIgnore]
        public CloudRepositorySettingsDef? CloudRepositorySettings { get; set; }

        /// <summary>
        /// Gets or sets the document settings in the client profile.
        /// </summary>
        /// <value>
        /// The document settings.
        /// </value>
        [XmlElement(ElementName = "DocSettings")]
        public DocSettingsDef DocumentSettings { get; set; }

        /// <summary>
        /// Gets or sets the attachment settings in the client profile.
        /// </summary>
        /// <value>
        /// The attachment settings.
        /// </value>
        [XmlElement(ElementName = "AttachmentSettings")]
        public AttachmentSettingsDef AttachmentSettings { get; set; }

        /// <summary>
        /// Gets or sets the import settings.
        /// </summary>
        /// <value>
        /// The import settings.
        /// </value>
        [XmlElement(ElementName = "ImportSettings")]
        public ImportSettingsDef ImportSettings { get; set; }

        /// <summary>
        /// Gets or sets the fields settings in the client profile.
        /// </summary>
        /// <value>
        /// The fields settings.
        /// </value>
        [XmlArray(ElementName = "Fields"), XmlArrayItem(ElementName = "LFField", Type = typeof(FieldSettingsDef))]
        public List<FieldSettingsDef> FieldSettings { get; set; }

        /// <summary>
        /// Gets or sets the tags settings in the client profile.
        /// </summary>
        /// <value>
        /// The tags settings.
        /// </value>
        [XmlArray(ElementName = "Tags"), XmlArrayItem(ElementName = "LFTag", Type = typeof(TagSettingsDef))]
        public List<TagSettingsDef> TagsSettings { get; set; }
    }

    /// <summary>
    /// A serializable class for import settings.
    /// </summary>
    [Serializable]
    public class ImportSettingsDef
    {
        /// <summary>
        /// Gets or sets the import conversion.
        /// </summary>
        /// <value>
        /// The import conversion.
        /// </value>
        [XmlAttribute(AttributeName = "ImportConversionList")]
        public string? ImportConversionList { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text will be extracted when emails are imported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to extract text; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "ExtractEdocText")]
        public bool ExtractEdocText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the annotations will be burned on image for the imported emails/attachments.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to burn annotations on image; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "BurnPDFAnnotationsOnImage")]
        public bool BurnPdfAnnotationsOnImage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the annotations will be saved in the imported emails/attachments.
        /// </summary>
        /// <value>
        ///   <c>true</c> to preserve annotations; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "PreservePDFAnnotations")]
        public bool PreservePdfAnnotations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether photos appear as black and white images in imported emails.
        /// </summary>
        /// <value>
        ///  <c>true</c> to import photos in monochrome; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "PDFImportMonochrome")]
        public bool PdfImportMonochrome { get; set; } = false;

        /// <summary>
        /// Deprecated. Using this XmlSerializer will convert PdfImportMonochrome to "true" for any documents that specified "false".
        /// </summary>
        public bool ShouldSerializePdfImportMonochrome()
        {
            // Always returning false means PDFImportMonochrome is never written. A value read from
            // an older file lasts only until the next save, after which it is dropped.
            return false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to generate pages when PDf documents are imported.
        /// </summary>
        /// <value>
        ///  <c>true</c> to generate pages in monochrome on PDF import; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "GeneratePagesOnPDFImport")]
        public bool GeneratePagesOnPdfImport { get; set; } = false;

        /// <summary>
        /// Gets or sets the resolution dots per inch (DPI) when PDf documents are imported.
        /// </summary>
        /// <value>
        /// The resolution in DPI.
        /// </value>
        [XmlAttribute(AttributeName = "PDFImportResolution")]
        public int PdfImportResolution { get; set; }

        /// <summary>
        /// Gets or sets the PDF generate page type.
        /// </summary>
        /// <value>
        /// The type of the PDF generate page.
        /// </value>
        [XmlAttribute(AttributeName = "PDFGeneratePageType")]
        public int PdfGeneratePageType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the original *.pdf document should be kept.
        /// </summary>
        /// <value>
        ///  <c>true</c> to keep the PDF documents; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "KeepPDFFile")]
        public bool KeepPDFFile { get; set; }

        /// <summary>
        /// Gets or sets the text lines threshold to generate the extracted text edoc page.
        /// </summary>
        /// <value>
        /// The text lines threshold to generate the extracted text edoc page.
        /// </value>
        [XmlAttribute(AttributeName = "TextLinesPerPage")]
        public int TextLinesPerPage { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportSettingsDef"/> class.
        /// </summary>
        public ImportSettingsDef()
        {
            // These defaults apply when ImportSettings or any of these attributes is absent: text
            // extraction, PDF annotation preservation and keeping the PDF file are all on.
            this.ExtractEdocText = true;
            this.PreservePdfAnnotations = true;
            this.KeepPDFFile = true;
            // int.MaxValue means there is in practice no line limit for starting a new
            // extracted-text page. A file that sets TextLinesPerPage replaces it, and 0 may be
            // read back when the attribute is written as 0.
            this.TextLinesPerPage = int.MaxValue;
        }
    }

    /// <summary>
    /// A serializable class for connection config settings used in OAuth2 authentication.
    /// </summary>
    [Serializable]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class OAuthConnection
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the authorization endpoint.
        /// </summary>
        /// <value>
        /// The authorization endpoint.
        /// </value>
        public string? AuthorizationEndpoint { get; set; }

        /// <summary>
        /// Gets or sets the token endpoint.
        /// </summary>
        /// <value>
        /// The token endpoint.
        /// </value>
        public string? TokenEndpoint { get; set; }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        public string? ClientId { get; set; }

        /// <summary>
        /// Gets or sets client secret.
        /// </summary>
        /// <value>
        /// The client secret.
        /// </value>
        public string? RawClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the scope.
        /// </summary>
        /// <value>
        /// The scope.
        /// </value>
        public string? Scope { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public string? State { get; set; }

        /// <summary>
        /// Gets or sets the code verifier.
        /// </summary>
        /// <value>
        /// The code verifier.
        /// </value>
        public string? CodeVerifier { get; set; }

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        /// <value>
        /// The access token.
        /// </value>
        public string? AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        /// <value>
        /// The refresh token.
        /// </value>
        public string? RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets the expiration time.
        /// </summary>
        /// <value>
        /// The expiration time.
        /// </value>
        public DateTime? ExpirationTime { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        public string? Error { get; set; }

        /// <summary>
        /// Gets or sets the profile id.
        /// </summary>
        /// <value>
        /// The profile id.
        /// </value>
        public string ProfileId { get; set; }

        /// <summary>
        /// Gets or sets the last modified time.
        /// </summary>
        /// <value>
        /// The last modified time.
        /// </value>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets the login hint.
        /// </summary>
        /// <value>
        /// The login hint.
        /// </value>
        public string? LoginHint { get; set; }

        /// <summary>
        /// Copies the values of this object to the values of another.
        /// </summary>
        /// <param name="other">The destination object.</param>
        public void CopyTo(OAuthConnection other)
        {
            // A null destination is ignored without an error.
            if (other != null)
            {
                // Id and ProfileId are not copied, so the destination keeps its own identity and
                // profile link while taking every other field. That includes the client secret and
                // the tokens.
                other.AuthorizationEndpoint = AuthorizationEndpoint;
                other.TokenEndpoint = TokenEndpoint;
                other.ClientId = ClientId;
                other.RawClientSecret = RawClientSecret;
                other.Scope = Scope;
                other.State = State;
                other.CodeVerifier = CodeVerifier;
                other.AccessToken = AccessToken;
                other.RefreshToken = RefreshToken;
                other.ExpirationTime = ExpirationTime;
                other.Error = Error;
                other.LastModifiedTime = LastModifiedTime;
                other.LoginHint = LoginHint;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OAuthConnection"/> class.
        /// </summary>
        public OAuthConnection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OAuthConnection"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="authEndpoint">The authentication endpoint.</param>
        /// <param name="tokenEndpoint">The token endpoint.</param>
        /// <param name="clientId">The client id.</param>
        /// <param name="clientSecret">The client secret.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="state">The state.</param>
        /// <param name="codeVerifier">The code verifier.</param>
        /// <param name="accessToken">The access token.</param>
        /// <param name="refreshToken">The refresh token.</param>
        /// <param name="expirationTime">The expiration time.</param>
        /// <param name="error">The error.</param>
        /// <param name="profileId">The profile id.</param>
        /// <param name="lastModifiedTime">The last modified time.</param>
        public OAuthConnection(string id, string authEndpoint, string tokenEndpoint, string clientId, string clientSecret, string scope, string state, string codeVerifier, string accessToken, string refreshToken, DateTime? expirationTime, string error, string profileId, DateTime lastModifiedTime)
        {
            // No value is checked here, and every argument is stored as given, including nulls.
            this.Id = id;
            this.AuthorizationEndpoint = authEndpoint;
            this.TokenEndpoint = tokenEndpoint;
            this.ClientId = clientId;
            this.RawClientSecret = clientSecret;
            this.Scope = scope;
            this.State = state;
            this.CodeVerifier = codeVerifier;
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
            this.ExpirationTime = expirationTime;
            this.Error = error;
            this.ProfileId = profileId;
            this.LastModifiedTime = lastModifiedTime;
        }
    }

    /// <summary>
    /// A serializable class for repository settings.
    /// </summary>
    [System.Serializable]
    public class RepositorySettingsDef
    {
        /// <summary>
        /// Gets or sets the Obnevio Server name settings.
        /// </summary>
        /// <value>
        /// The server.
        /// </value>
        [XmlAttribute(AttributeName = "Server")]
        public string? Server { get; set; }

        /// <summary>
        /// Gets or sets the Obnevio repository settings.
        /// </summary>
        /// <value>
        /// The repository settings.
        /// </value>
        [XmlAttribute(AttributeName = "Repository")]
        public string? Repository { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the repository uses SSL.
        /// </summary>
        /// <value>
        /// <c>true</c> if the repository uses SSL; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "UseSSL")]
        public bool UseSSL { get; set; }

        /// <summary>
        /// Gets or sets the Obnevio username settings.
        /// </summary>
        /// <value>
        /// The user name.
        /// </value>
        [XmlAttribute(AttributeName = "Username")]
        public string? UserName { get; set; }

        /// <summary>
        /// Gets or sets the Obnevio raw password (in encrypted format) settings.
        /// </summary>
        /// <value>
        /// The raw password.
        /// </value>
        [XmlAttribute(AttributeName = "Password")]
        public string? RawPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the repository is a Obnevio Cloud repository.
        /// </summary>
        /// <value>
        /// <c>true</c> if the repository is a Obnevio Cloud repository; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute(AttributeName = "IsCloud")]
        public bool IsCloud { get; set; }

        /// <summary>
        /// Gets or sets the Obnevio Cloud account identifier settings.
        /// </summary>
        /// <value>
        /// The Obnevio Cloud account identifier.
        /// </value>
        [XmlAttribute(AttributeName = "CloudAccountId")]
        public string? CloudAccountId { get; set; }

        /// <summary>
        /// Gets or sets the Obnevio cloud username settings.
        /// </summary>
        /// <value>
        /// The cloud user name.
        /// </value>
        [XmlAttribute(AttributeName = "CloudUsername")]
        public string? CloudUsername { get; set; }

        /// <summary>
        /// Gets or sets the Obnevio cloud password settings (in encrypted format by client profile utility).
        /// </summary>
        /// <value>
        /// The cloud raw password.
        /// </value>
        [XmlAttribute(AttributeName = "CloudPassword")]
        public string? CloudRawPassword { get; set; }
    }

    /// <summary>
    /// A serializable class for tag settings definition.
    /// </summary>
    [Serializable]
    public class TagSettingsDef
    {
        /// <summary>
        /// Gets or sets the name of the tag.
        /// </summary>
        /// <value>
        /// The name of the tag.
        /// </value>
        [XmlAttribute(AttributeName = "Name")]
        public string? TagName { get; set; }

        /// <summary>
        /// Gets or sets the comment of the tag.
        /// </summary>
        /// <value>
        /// The comment of the tag.
        /// </value>
        [XmlAttribute(AttributeName = "Comment")]
        public string? Comment { get; set; }
    }
}
