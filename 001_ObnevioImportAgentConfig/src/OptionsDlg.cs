/*
 * A Windows Forms dialog that loads the import agent's settings, shows them on three tabs and
 * writes them back when OK is pressed. The constructor runs in a fixed order: it builds a map from
 * OCR language names to localized names, creates the controls, mirrors them for right-to-left
 * cultures and then sets their texts. On Load, OptionsDlg_Load copies stored values into the
 * controls, and LoadOCRSettings fills the OCR language and priority lists. The language list comes
 * from the local engine or from the map, depending on the DCC checkbox. btnOK_Click loads the
 * settings again, copies control values over them, checks DCC if it is enabled and saves. File
 * extensions are shown with a leading dot and stored without it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using System.ComponentModel;

using Obnevio.ImportAgent.Library;
using static Obnevio.ImportAgent.Library.Resources;
using Obnevio.ImportAgent.Config.Utils;
using Obnevio.ImportAgent.Config.LocalResources;
using Microsoft.Win32;
using OnlineHelpUtil = Obnevio.ImportAgent.Config.Utils.OnlineHelpUtil;

namespace Obnevio.ImportAgent.Config
{
	/// <summary>
	/// Modal options form. After a successful OK, its public HadChanges flag tells whether anything
	/// was written.
	/// </summary>
	public class OptionsDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays false unless btnOK_Click reaches the save step. It then takes the return value of
		/// settings.Save(), and is forced to true if the count text differed and was saved.
		/// </summary>
		public bool HadChanges = false;
		private System.Windows.Forms.NumericUpDown numInterval;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPageFileTypes;
		private System.Windows.Forms.NumericUpDown numMinFileAge;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label8;
        /// <summary>
        /// Count string read from Persistence.LoadCount, both on load and again on OK.
        /// numCount.Text is compared with it as a string, so SaveCount runs only when the text
        /// differs.
        /// </summary>
        private string strOriginalCount = "0"; // Default is zero
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.CheckBox chkListFiles;
		private System.Windows.Forms.CheckBox chkBriefcaseFiles;
		private System.Windows.Forms.CheckedListBox chkLstImageExtensions;
        /// <summary>
        /// Maps lowercase language names to the localized names taken from the txtOCRLanguages
        /// resource. It stays empty unless that resource splits into exactly 136 parts. When it is
        /// empty, ConvertToCurrentLanguage returns its input unchanged and the DCC language list
        /// has no entries.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> ocrnames = new System.Collections.Generic.Dictionary<string, string>();
        private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label7;
		/// <summary>
		/// CountUpDown control whose Text, not its Value, is compared with strOriginalCount and
		/// saved.
		/// </summary>
		private CountUpDown numCount;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.TabPage tabPageAdvanced;
		private System.Windows.Forms.TabPage tabPageGeneral;
		private System.Windows.Forms.CheckBox chkTruncateLongValues;
        private System.Windows.Forms.ListBox lstTextExtensions;
        private System.Windows.Forms.Button btnAddTextExtension;
        private System.Windows.Forms.Button btnRemoveTextExtension;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.ComboBox cmbOCRLanguage;
        private System.Windows.Forms.CheckBox chkOCRDecolumnize;
        private System.Windows.Forms.CheckBox chkOCRAutoOrient;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtExceptionFolder;
        private System.Windows.Forms.ComboBox cmbOCRPriority;
        private System.Windows.Forms.Label label14;
        /// <summary>
        /// Cleared when LoadOCRSettings cannot build the OCR lists. While it is false, btnOK_Click
        /// leaves the stored OCR language, decolumnize and enhancement values untouched, and
        /// _bnConfigure_Click does not save.
        /// </summary>
        private bool _enableOCR = true;
        // Ocr languages for client/task based manipulation
        private string LFOCR_ENGLISH_STRING = "English";
        /// <summary>
        /// These names, together with the English one above, are lowercased to become ocrnames
        /// keys. PopulateLanguageNames pairs them by position with the resource entries, so their
        /// order must match the resource order. Two names that are equal once lowercased would make
        /// Dictionary.Add throw inside the constructor.
        /// </summary>
        private string LFOCR_GERMAN_STRING = "German";
        private string LFOCR_FRENCH_STRING = "French";
        private string LFOCR_SPANISH_STRING = "Spanish";
        private string LFOCR_ITALIAN_STRING = "Italian";
        private string LFOCR_SWEDISH_STRING = "Swedish";
        private string LFOCR_DANISH_STRING = "Danish";
        private string LFOCR_NORWEGIAN_STRING = "Norwegian";
        private string LFOCR_DUTCH_STRING = "Dutch";
        private string LFOCR_PORTUGUESE_STRING = "Portuguese";
        private string LFOCR_BRAZILIAN_STRING = "Brazilian";
        private string LFOCR_GALICIAN_STRING = "Galician";
        private string LFOCR_ICELANDIC_STRING = "Icelandic";
        private string LFOCR_GREEK_STRING = "Greek";
        private string LFOCR_CZECH_STRING = "Czech";
        private string LFOCR_HUNGARIAN_STRING = "Hungarian";
        private string LFOCR_POLISH_STRING = "Polish";
        private string LFOCR_ROMANIAN_STRING = "Romanian";
        private string LFOCR_SLOVAK_STRING = "Slovak";
        private string LFOCR_CROATIAN_STRING = "Croatian";
        private string LFOCR_SERBIAN_STRING = "Serbian";
        private string LFOCR_SLOVENIAN_STRING = "Slovenian";
        private string LFOCR_LUXEMB_STRING = "Luxemb";
        private string LFOCR_FINNISH_STRING = "Finnish";
        private string LFOCR_TURKISH_STRING = "Turkish";
        private string LFOCR_RUSSIAN_STRING = "Russian";
        private string LFOCR_BYELORUSSIAN_STRING = "Byelorussian";
        private string LFOCR_UKRAINIAN_STRING = "Ukrainian";
        private string LFOCR_MACEDONIAN_STRING = "Macedonian";
        private string LFOCR_BULGARIAN_STRING = "Bulgarian";
        private string LFOCR_ESTONIAN_STRING = "Estonian";
        private string LFOCR_LITHUANIAN_STRING = "Lithuanian";
        private string LFOCR_AFRIKAANS_STRING = "Afrikaans";
        private string LFOCR_ALBANIAN_STRING = "Albanian";
        private string LFOCR_CATALAN_STRING = "Catalan";
        private string LFOCR_IRISH_GAELIC_STRING = "Irish Gaelic";
        private string LFOCR_SCOTTISH_GAELIC_STRING = "Scottish Gaelic";
        private string LFOCR_BASQUE_STRING = "Basque";
        private string LFOCR_BRETON_STRING = "Breton";
        private string LFOCR_CORSE_STRING = "Corse";
        private string LFOCR_FRISIAN_STRING = "Frisian";
        private string LFOCR_NYNORSK_STRING = "Nynorsk";
        private string LFOCR_INDONESIAN_STRING = "Indonesian";
        private string LFOCR_MALAY_STRING = "Malay";
        private string LFOCR_SWAHILI_STRING = "Swahili";
        private string LFOCR_TAGALOG_STRING = "Tagalog";
        private string LFOCR_JAPANESE_STRING = "Japanese";
        private string LFOCR_KOREAN_STRING = "Korean";
        private string LFOCR_SCHINESE_STRING = "Simplified Chinese";
        private string LFOCR_TCHINESE_STRING = "Traditional Chinese";
        private string LFOCR_AMERICAN_STRING = "American";
        private string LFOCR_BRITISH_STRING = "British";
        private string LFOCR_PANEURO_STRING = "PanEuro";
        private string LFOCR_MALTESE_STRING = "Maltese";
        private string LFOCR_LATVIAN_STRING = "Latvian";
        private string LFOCR_ESPERANTO_STRING = "Esperanto";
        private string LFOCR_SERBIANCYRILLIC_STRING = "Serbian(Cyrillic)";
        private string LFOCR_MOLDAVIAN_STRING = "Moldavian";
        private string LFOCR_AYMARA_STRING = "Aymara";
        private string LFOCR_BEMBA_STRING = "Bemba";
        private string LFOCR_BLACKFOOT_STRING = "Blackfoot";
        private string LFOCR_BUGOTU_STRING = "Bugotu";
        private string LFOCR_CHAMORRO_STRING = "Chamorro";
        private string LFOCR_CHECHEN_STRING = "Chechen";
        private string LFOCR_CHUANA_STRING = "Chuana";
        private string LFOCR_CROW_STRING = "Crow";
        private string LFOCR_ESKIMO_STRING = "Eskimo";
        private string LFOCR_FAROESE_STRING = "Faroese";
        private string LFOCR_FIJIAN_STRING = "Fijian";
        private string LFOCR_FRIULIAN_STRING = "Friulian";
        private string LFOCR_GANDA_STRING = "Ganda";
        private string LFOCR_GUARANI_STRING = "Guarani";
        private string LFOCR_HANI_STRING = "Hani";
        private string LFOCR_HAWAIIAN_STRING = "Hawaiian";
        private string LFOCR_IDO_STRING = "Ido";
        private string LFOCR_INTERLINGUA_STRING = "Interlingua";
        private string LFOCR_KABARDIAN_STRING = "Kabardian";
        private string LFOCR_KASUB_STRING = "Kasub";
        private string LFOCR_KAWA_STRING = "Kawa";
        private string LFOCR_KIKUYU_STRING = "Kikuyu";
        private string LFOCR_KONGO_STRING = "Kongo";
        private string LFOCR_KPELLE_STRING = "Kpelle";
        private string LFOCR_KURDISH_STRING = "Kurdish";
        private string LFOCR_LATIN_STRING = "Latin";
        private string LFOCR_LUBA_STRING = "Luba";
        private string LFOCR_MALAGASY_STRING = "Malagasy";
        private string LFOCR_MALINKE_STRING = "Malinke";
        private string LFOCR_MAORI_STRING = "Maori";
        private string LFOCR_MAYAN_STRING = "Mayan";
        private string LFOCR_MIAO_STRING = "Miao";
        private string LFOCR_MINANKABAW_STRING = "Minankabaw";
        private string LFOCR_MOHAWK_STRING = "Mohawk";
        private string LFOCR_NAHUATL_STRING = "Nahuatl";
        private string LFOCR_NYANJA_STRING = "Nyanja";
        private string LFOCR_OCCIDENTAL_STRING = "Occidental";
        private string LFOCR_OJIBWAY_STRING = "Ojibway";
        private string LFOCR_PAPIAMENTO_STRING = "Papiamento";
        private string LFOCR_PIDGIN_STRING = "Pidgin";
        private string LFOCR_PROVENCAL_STRING = "Provencal";
        private string LFOCR_QUECHUA_STRING = "Quechua";
        private string LFOCR_RHAETIC_STRING = "Rhaetic";
        private string LFOCR_ROMANY_STRING = "Romany";
        private string LFOCR_RUANDA_STRING = "Ruanda";
        private string LFOCR_RUNDI_STRING = "Rundi";
        private string LFOCR_SAMOAN_STRING = "Samoan";
        private string LFOCR_SARDINIAN_STRING = "Sardinian";
        private string LFOCR_SHONA_STRING = "Shona";
        private string LFOCR_SIOUX_STRING = "Sioux";
        private string LFOCR_SAMI_STRING = "Sami";
        private string LFOCR_LULE_STRING = "Lule";
        private string LFOCR_SAMINORTHERN_STRING = "Northern Sami";
        private string LFOCR_SAMISOUTHERN_STRING = "Southern Sami";
        private string LFOCR_SOMALI_STRING = "Somali";
        private string LFOCR_SOTHO_STRING = "Sotho";
        private string LFOCR_SUNDANESE_STRING = "Sundanese";
        private string LFOCR_SWAZI_STRING = "Swazi";
        private string LFOCR_TAHITIAN_STRING = "Tahitian";
        private string LFOCR_TINPO_STRING = "Tinpo";
        private string LFOCR_TONGAN_STRING = "Tongan";
        private string LFOCR_TUN_STRING = "Tun";
        private string LFOCR_VISAYAN_STRING = "Visayan";
        private string LFOCR_WELSH_STRING = "Welsh";
        private string LFOCR_WEND_STRING = "Wend";
        private string LFOCR_WOLOF_STRING = "Wolof";
        private string LFOCR_XHOSA_STRING = "Xhosa";
        private string LFOCR_ZAPOTEC_STRING = "Zapotec";
        private string LFOCR_ZULU_STRING = "Zulu";
        private string LFOCR_PORTUGUESE_BRAZIL_STRING = "Portuguese(Brazil)";
        private string LFOCR_SERBIAN_LATIN_STRING = "Serbian(Latin)";
        private string LFOCR_LUXEMBOURGIAN_STRING = "Luxembourgian";
        private string LFOCR_GAELIC_IRISH_STRING = "Gaelic(Irish)";
        private string LFOCR_GAELIC_SCOTTISH_STRING = "Gaelic(Scottish)";
        private string LFOCR_CORSICAN_STRING = "Corsican";
        private string LFOCR_CHINESE_SIMPLE_STRING = "Chinese Simplified";
        private string LFOCR_CHINESE_TRADITL_STRING = "Chinese Traditional";
        private string LFOCR_VIETNAMESE_STRING = "Vietnamese";
        /// <summary>
        /// Opens the image cleanup dialog. It is enabled only while the auto-orient / image
        /// enhancement box is checked and OCR is available.
        /// </summary>
        private System.Windows.Forms.Button _bnConfigure;
        /// <summary>
        /// Turns on DCC OCR. Its CheckedChanged handler enables the scheduler and port fields and
        /// rebuilds the language list.
        /// </summary>
        private System.Windows.Forms.CheckBox _cbUseDCC;
        private System.Windows.Forms.TextBox _tbScheduler;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label _lbScheduler;
        /// <summary>
        /// DCC port number. The dialog's start-up default is 8108 when the stored settings cannot
        /// be loaded.
        /// </summary>
        private System.Windows.Forms.NumericUpDown _tbPort;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.CheckBox chkXmlFiles;
        private System.Windows.Forms.GroupBox groupBoxThreadCount;
        /// <summary>
        /// Thread count, limited to 1..2147483. On load, a stored value below 1 is replaced by the
        /// processor count.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numThreadCount;
        private System.Windows.Forms.CheckBox chkEnableParallelMode;

        /// <summary>
        /// The language map is filled before the controls exist. The only requirement is that it is
        /// ready before the Load event, because the OCR lists are built through
        /// ConvertToCurrentLanguage at that point.
        /// </summary>
        public OptionsDlg()
        {
            // Create the drop-down languages list for ocr engine.
            this.PopulateLanguageNames();

            InitializeComponent();

            // Mirroring has to follow InitializeComponent, because it reads the final sizes and
            // positions that the resources gave each control.
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.RightToLeft = RightToLeft.Yes;
                this.RightToLeftLayout = true;
                tabControl1.RightToLeft = RightToLeft.Yes;
                tabControl1.RightToLeftLayout = true;
                // Only the tab control's subtree is repositioned by the recursion. The OK, Cancel
                // and Help buttons, which sit directly on the form, get only the form-level
                // right-to-left settings.
                RightAlignAllControls(tabControl1);
            }

            // Runs after InitializeComponent so that DialogResources texts replace the ones
            // applied from the form's resources.
            InitializeStrings();

            // Taken from DialogResources like the texts above, not from the form's own resources.
            this.Icon = DialogResources.ImportAgent;
        }

        /// <summary>
        /// Recursively flips each child's X inside its container: newX = container.Width -
        /// child.Width - oldX. For example, in a container 400 wide, a child 100 wide at X 20 moves
        /// to 400 - 100 - 20 = 280. Each child's own children are then flipped within that child's
        /// width. Y is unchanged, and running it twice restores the original layout.
        /// </summary>
        void RightAlignAllControls(Control container)
        {
            foreach (Control c in container.Controls)
            {
                c.RightToLeft = RightToLeft.Yes;
                c.Location = new Point(container.Width - c.Size.Width - c.Location.X, c.Location.Y);
                RightAlignAllControls(c);
            }
        }

        /// <summary>
        /// Disposes the component container only on an explicit dispose (disposing true), then lets
        /// the base form release the controls.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

        

		#region Windows Form Designer generated code
        /// <summary>
        /// Splits the localized txtOCRLanguages resource on '|' and pairs entry i with the i-th
        /// LFOCR name. For example, OcrNames[10] becomes the display name for the key "brazilian".
        /// With any count other than 136 the map is left empty and no error is raised, so all
        /// language names appear untranslated.
        /// </summary>
        void PopulateLanguageNames()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsDlg));
            string[] OcrNames = ResMan.GetString("txtOCRLanguages").Split('|');
            // 136 equals the number of LFOCR name fields. A shorter list would otherwise cause an
            // index exception partway through the Add calls.
            if(OcrNames.Length == 136)
            {
                ocrnames.Add(LFOCR_ENGLISH_STRING.ToLower(), OcrNames[0]);
                ocrnames.Add(LFOCR_GERMAN_STRING.ToLower(), OcrNames[1]);
                ocrnames.Add(LFOCR_FRENCH_STRING.ToLower(), OcrNames[2]);
                ocrnames.Add(LFOCR_SPANISH_STRING.ToLower(), OcrNames[3]);
                ocrnames.Add(LFOCR_ITALIAN_STRING.ToLower(), OcrNames[4]);
                ocrnames.Add(LFOCR_SWEDISH_STRING.ToLower(), OcrNames[5]);
                ocrnames.Add(LFOCR_DANISH_STRING.ToLower(), OcrNames[6]);
                ocrnames.Add(LFOCR_NORWEGIAN_STRING.ToLower(), OcrNames[7]);
                ocrnames.Add(LFOCR_DUTCH_STRING.ToLower(), OcrNames[8]);
                ocrnames.Add(LFOCR_PORTUGUESE_STRING.ToLower(), OcrNames[9]);
                ocrnames.Add(LFOCR_BRAZILIAN_STRING.ToLower(), OcrNames[10]);
                ocrnames.Add(LFOCR_GALICIAN_STRING.ToLower(), OcrNames[11]);
                ocrnames.Add(LFOCR_ICELANDIC_STRING.ToLower(), OcrNames[12]);
                ocrnames.Add(LFOCR_GREEK_STRING.ToLower(), OcrNames[13]);
                ocrnames.Add(LFOCR_CZECH_STRING.ToLower(), OcrNames[14]);
                ocrnames.Add(LFOCR_HUNGARIAN_STRING.ToLower(), OcrNames[15]);
                ocrnames.Add(LFOCR_POLISH_STRING.ToLower(), OcrNames[16]);
                ocrnames.Add(LFOCR_ROMANIAN_STRING.ToLower(), OcrNames[17]);
                ocrnames.Add(LFOCR_SLOVAK_STRING.ToLower(), OcrNames[18]);
                ocrnames.Add(LFOCR_CROATIAN_STRING.ToLower(), OcrNames[19]);
                ocrnames.Add(LFOCR_SERBIAN_STRING.ToLower(), OcrNames[20]);
                ocrnames.Add(LFOCR_SLOVENIAN_STRING.ToLower(), OcrNames[21]);
                ocrnames.Add(LFOCR_LUXEMB_STRING.ToLower(), OcrNames[22]);
                ocrnames.Add(LFOCR_FINNISH_STRING.ToLower(), OcrNames[23]);
                ocrnames.Add(LFOCR_TURKISH_STRING.ToLower(), OcrNames[24]);
                ocrnames.Add(LFOCR_RUSSIAN_STRING.ToLower(), OcrNames[25]);
                ocrnames.Add(LFOCR_BYELORUSSIAN_STRING.ToLower(), OcrNames[26]);
                ocrnames.Add(LFOCR_UKRAINIAN_STRING.ToLower(), OcrNames[27]);
                ocrnames.Add(LFOCR_MACEDONIAN_STRING.ToLower(), OcrNames[28]);
                ocrnames.Add(LFOCR_BULGARIAN_STRING.ToLower(), OcrNames[29]);
                ocrnames.Add(LFOCR_ESTONIAN_STRING.ToLower(), OcrNames[30]);
                ocrnames.Add(LFOCR_LITHUANIAN_STRING.ToLower(), OcrNames[31]);
                ocrnames.Add(LFOCR_AFRIKAANS_STRING.ToLower(), OcrNames[32]);
                ocrnames.Add(LFOCR_ALBANIAN_STRING.ToLower(), OcrNames[33]);
                ocrnames.Add(LFOCR_CATALAN_STRING.ToLower(), OcrNames[34]);
                ocrnames.Add(LFOCR_IRISH_GAELIC_STRING.ToLower(), OcrNames[35]);
                ocrnames.Add(LFOCR_SCOTTISH_GAELIC_STRING.ToLower(), OcrNames[36]);
                ocrnames.Add(LFOCR_BASQUE_STRING.ToLower(), OcrNames[37]);
                ocrnames.Add(LFOCR_BRETON_STRING.ToLower(), OcrNames[38]);
                ocrnames.Add(LFOCR_CORSE_STRING.ToLower(), OcrNames[39]);
                ocrnames.Add(LFOCR_FRISIAN_STRING.ToLower(), OcrNames[40]);
                ocrnames.Add(LFOCR_NYNORSK_STRING.ToLower(), OcrNames[41]);
                ocrnames.Add(LFOCR_INDONESIAN_STRING.ToLower(), OcrNames[42]);
                ocrnames.Add(LFOCR_MALAY_STRING.ToLower(), OcrNames[43]);
                ocrnames.Add(LFOCR_SWAHILI_STRING.ToLower(), OcrNames[44]);
                ocrnames.Add(LFOCR_TAGALOG_STRING.ToLower(), OcrNames[45]);
                ocrnames.Add(LFOCR_JAPANESE_STRING.ToLower(), OcrNames[46]);
                ocrnames.Add(LFOCR_KOREAN_STRING.ToLower(), OcrNames[47]);
                ocrnames.Add(LFOCR_SCHINESE_STRING.ToLower(), OcrNames[48]);
                ocrnames.Add(LFOCR_TCHINESE_STRING.ToLower(), OcrNames[49]);
                ocrnames.Add(LFOCR_AMERICAN_STRING.ToLower(), OcrNames[50]);
                ocrnames.Add(LFOCR_BRITISH_STRING.ToLower(), OcrNames[51]);
                ocrnames.Add(LFOCR_PANEURO_STRING.ToLower(), OcrNames[52]);
                ocrnames.Add(LFOCR_MALTESE_STRING.ToLower(), OcrNames[53]);
                ocrnames.Add(LFOCR_LATVIAN_STRING.ToLower(), OcrNames[54]);
                ocrnames.Add(LFOCR_ESPERANTO_STRING.ToLower(), OcrNames[55]);
                ocrnames.Add(LFOCR_SERBIANCYRILLIC_STRING.ToLower(), OcrNames[56]);
                ocrnames.Add(LFOCR_MOLDAVIAN_STRING.ToLower(), OcrNames[57]);
                ocrnames.Add(LFOCR_AYMARA_STRING.ToLower(), OcrNames[58]);
                ocrnames.Add(LFOCR_BEMBA_STRING.ToLower(), OcrNames[59]);
                ocrnames.Add(LFOCR_BLACKFOOT_STRING.ToLower(), OcrNames[60]);
                ocrnames.Add(LFOCR_BUGOTU_STRING.ToLower(), OcrNames[61]);
                ocrnames.Add(LFOCR_CHAMORRO_STRING.ToLower(), OcrNames[62]);
                ocrnames.Add(LFOCR_CHECHEN_STRING.ToLower(), OcrNames[63]);
                ocrnames.Add(LFOCR_CHUANA_STRING.ToLower(), OcrNames[64]);
                ocrnames.Add(LFOCR_CROW_STRING.ToLower(), OcrNames[65]);
                ocrnames.Add(LFOCR_ESKIMO_STRING.ToLower(), OcrNames[66]);
                ocrnames.Add(LFOCR_FAROESE_STRING.ToLower(), OcrNames[67]);
                ocrnames.Add(LFOCR_FIJIAN_STRING.ToLower(), OcrNames[68]);
                ocrnames.Add(LFOCR_FRIULIAN_STRING.ToLower(), OcrNames[69]);
                ocrnames.Add(LFOCR_GANDA_STRING.ToLower(), OcrNames[70]);
                ocrnames.Add(LFOCR_GUARANI_STRING.ToLower(), OcrNames[71]);
                ocrnames.Add(LFOCR_HANI_STRING.ToLower(), OcrNames[72]);
                ocrnames.Add(LFOCR_HAWAIIAN_STRING.ToLower(), OcrNames[73]);
                ocrnames.Add(LFOCR_IDO_STRING.ToLower(), OcrNames[74]);
                ocrnames.Add(LFOCR_INTERLINGUA_STRING.ToLower(), OcrNames[75]);
                ocrnames.Add(LFOCR_KABARDIAN_STRING.ToLower(), OcrNames[76]);
                ocrnames.Add(LFOCR_KASUB_STRING.ToLower(), OcrNames[77]);
                ocrnames.Add(LFOCR_KAWA_STRING.ToLower(), OcrNames[78]);
                ocrnames.Add(LFOCR_KIKUYU_STRING.ToLower(), OcrNames[79]);
                ocrnames.Add(LFOCR_KONGO_STRING.ToLower(), OcrNames[80]);
                ocrnames.Add(LFOCR_KPELLE_STRING.ToLower(), OcrNames[81]);
                ocrnames.Add(LFOCR_KURDISH_STRING.ToLower(), OcrNames[82]);
                ocrnames.Add(LFOCR_LATIN_STRING.ToLower(), OcrNames[83]);
                ocrnames.Add(LFOCR_LUBA_STRING.ToLower(), OcrNames[84]);
                ocrnames.Add(LFOCR_MALAGASY_STRING.ToLower(), OcrNames[85]);
                ocrnames.Add(LFOCR_MALINKE_STRING.ToLower(), OcrNames[86]);
                ocrnames.Add(LFOCR_MAORI_STRING.ToLower(), OcrNames[87]);
                ocrnames.Add(LFOCR_MAYAN_STRING.ToLower(), OcrNames[88]);
                ocrnames.Add(LFOCR_MIAO_STRING.ToLower(), OcrNames[89]);
                ocrnames.Add(LFOCR_MINANKABAW_STRING.ToLower(), OcrNames[90]);
                ocrnames.Add(LFOCR_MOHAWK_STRING.ToLower(), OcrNames[91]);
                ocrnames.Add(LFOCR_NAHUATL_STRING.ToLower(), OcrNames[92]);
                ocrnames.Add(LFOCR_NYANJA_STRING.ToLower(), OcrNames[93]);
                ocrnames.Add(LFOCR_OCCIDENTAL_STRING.ToLower(), OcrNames[94]);
                ocrnames.Add(LFOCR_OJIBWAY_STRING.ToLower(), OcrNames[95]);
                ocrnames.Add(LFOCR_PAPIAMENTO_STRING.ToLower(), OcrNames[96]);
                ocrnames.Add(LFOCR_PIDGIN_STRING.ToLower(), OcrNames[97]);
                ocrnames.Add(LFOCR_PROVENCAL_STRING.ToLower(), OcrNames[98]);
                ocrnames.Add(LFOCR_QUECHUA_STRING.ToLower(), OcrNames[99]);
                ocrnames.Add(LFOCR_RHAETIC_STRING.ToLower(), OcrNames[100]);
                ocrnames.Add(LFOCR_ROMANY_STRING.ToLower(), OcrNames[101]);
                ocrnames.Add(LFOCR_RUANDA_STRING.ToLower(), OcrNames[102]);
                ocrnames.Add(LFOCR_RUNDI_STRING.ToLower(), OcrNames[103]);
                ocrnames.Add(LFOCR_SAMOAN_STRING.ToLower(), OcrNames[104]);
                ocrnames.Add(LFOCR_SARDINIAN_STRING.ToLower(), OcrNames[105]);
                ocrnames.Add(LFOCR_SHONA_STRING.ToLower(), OcrNames[106]);
                ocrnames.Add(LFOCR_SIOUX_STRING.ToLower(), OcrNames[107]);
                ocrnames.Add(LFOCR_SAMI_STRING.ToLower(), OcrNames[108]);
                ocrnames.Add(LFOCR_LULE_STRING.ToLower(), OcrNames[109]);
                ocrnames.Add(LFOCR_SAMINORTHERN_STRING.ToLower(), OcrNames[110]);
                ocrnames.Add(LFOCR_SAMISOUTHERN_STRING.ToLower(), OcrNames[111]);
                ocrnames.Add(LFOCR_SOMALI_STRING.ToLower(), OcrNames[112]);
                ocrnames.Add(LFOCR_SOTHO_STRING.ToLower(), OcrNames[113]);
                ocrnames.Add(LFOCR_SUNDANESE_STRING.ToLower(), OcrNames[114]);
                ocrnames.Add(LFOCR_SWAZI_STRING.ToLower(), OcrNames[115]);
                ocrnames.Add(LFOCR_TAHITIAN_STRING.ToLower(), OcrNames[116]);
                ocrnames.Add(LFOCR_TINPO_STRING.ToLower(), OcrNames[117]);
                ocrnames.Add(LFOCR_TONGAN_STRING.ToLower(), OcrNames[118]);
                ocrnames.Add(LFOCR_TUN_STRING.ToLower(), OcrNames[119]);
                ocrnames.Add(LFOCR_VISAYAN_STRING.ToLower(), OcrNames[120]);
                ocrnames.Add(LFOCR_WELSH_STRING.ToLower(), OcrNames[121]);
                ocrnames.Add(LFOCR_WEND_STRING.ToLower(), OcrNames[122]);
                ocrnames.Add(LFOCR_WOLOF_STRING.ToLower(), OcrNames[123]);
                ocrnames.Add(LFOCR_XHOSA_STRING.ToLower(), OcrNames[124]);
                ocrnames.Add(LFOCR_ZAPOTEC_STRING.ToLower(), OcrNames[125]);
                ocrnames.Add(LFOCR_ZULU_STRING.ToLower(), OcrNames[126]);
                ocrnames.Add(LFOCR_PORTUGUESE_BRAZIL_STRING.ToLower(), OcrNames[127]);
                ocrnames.Add(LFOCR_SERBIAN_LATIN_STRING.ToLower(), OcrNames[128]);
                ocrnames.Add(LFOCR_LUXEMBOURGIAN_STRING.ToLower(), OcrNames[129]);
                ocrnames.Add(LFOCR_GAELIC_IRISH_STRING.ToLower(), OcrNames[130]);
                ocrnames.Add(LFOCR_GAELIC_SCOTTISH_STRING.ToLower(), OcrNames[131]);
                ocrnames.Add(LFOCR_CORSICAN_STRING.ToLower(), OcrNames[132]);
                ocrnames.Add(LFOCR_CHINESE_SIMPLE_STRING.ToLower(), OcrNames[133]);
                ocrnames.Add(LFOCR_CHINESE_TRADITL_STRING.ToLower(), OcrNames[134]);
                ocrnames.Add(LFOCR_VIETNAMESE_STRING.ToLower(), OcrNames[135]);
            }
        }
        /// <summary>
        /// Case-insensitive lookup, done by lowercasing the argument before the dictionary check.
        /// For example, "English" returns the resource's first entry, while an unknown name such as
        /// "Klingon" comes back unchanged. A null argument throws at ToLower.
        /// </summary>
        string ConvertToCurrentLanguage(string ocrlanguage)
        {
            if (ocrnames.ContainsKey(ocrlanguage.ToLower()))
            {
                return ocrnames[ocrlanguage.ToLower()];
            }

            return ocrlanguage;
        }
		
		/// <summary>
		/// Creates every control and applies its layout and text from the form's resources. It sets
		/// the numeric ranges (interval 1..2147483, minimum file age 0..int.MaxValue, count
		/// 0..int.MaxValue, threads 1..2147483). It also wires the handlers for Load, OK, Help,
		/// Configure, the DCC checkbox, the auto-orient checkbox and the text-extension list and
		/// buttons. The Cancel button carries DialogResult.Cancel, so it closes the dialog without
		/// any handler; OK has no DialogResult and closes only when btnOK_Click sets one.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsDlg));
            this.numInterval = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.numMinFileAge = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.numCount = new Obnevio.ImportAgent.Config.CountUpDown();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this._cbUseDCC = new System.Windows.Forms.CheckBox();
            this._lbScheduler = new System.Windows.Forms.Label();
            this._tbScheduler = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this._tbPort = new System.Windows.Forms.NumericUpDown();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.label12 = new System.Windows.Forms.Label();
            this.cmbOCRLanguage = new System.Windows.Forms.ComboBox();
            this.chkOCRDecolumnize = new System.Windows.Forms.CheckBox();
            this.chkOCRAutoOrient = new System.Windows.Forms.CheckBox();
            this._bnConfigure = new System.Windows.Forms.Button();
            this.label14 = new System.Windows.Forms.Label();
            this.cmbOCRPriority = new System.Windows.Forms.ComboBox();
            this.tabPageFileTypes = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.chkLstImageExtensions = new System.Windows.Forms.CheckedListBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lstTextExtensions = new System.Windows.Forms.ListBox();
            this.btnAddTextExtension = new System.Windows.Forms.Button();
            this.btnRemoveTextExtension = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.chkListFiles = new System.Windows.Forms.CheckBox();
            this.chkXmlFiles = new System.Windows.Forms.CheckBox();
            this.chkBriefcaseFiles = new System.Windows.Forms.CheckBox();
            this.tabPageAdvanced = new System.Windows.Forms.TabPage();
            this.chkEnableParallelMode = new System.Windows.Forms.CheckBox();
            this.groupBoxThreadCount = new System.Windows.Forms.GroupBox();
            this.numThreadCount = new System.Windows.Forms.NumericUpDown();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtExceptionFolder = new System.Windows.Forms.TextBox();
            this.chkTruncateLongValues = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numInterval)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMinFileAge)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCount)).BeginInit();
            this.groupBox10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._tbPort)).BeginInit();
            this.groupBox8.SuspendLayout();
            this.tabPageFileTypes.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.tabPageAdvanced.SuspendLayout();
            this.groupBoxThreadCount.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numThreadCount)).BeginInit();
            this.groupBox9.SuspendLayout();
            this.SuspendLayout();
            // 
            // numInterval
            // 
            resources.ApplyResources(this.numInterval, "numInterval");
            this.numInterval.Maximum = new decimal(new int[] {
            2147483,
            0,
            0,
            0});
            this.numInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numInterval.Name = "numInterval";
            this.numInterval.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.numInterval);
            this.groupBox1.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.numMinFileAge);
            this.groupBox2.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // numMinFileAge
            // 
            resources.ApplyResources(this.numMinFileAge, "numMinFileAge");
            this.numMinFileAge.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.numMinFileAge.Name = "numMinFileAge";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageGeneral);
            this.tabControl1.Controls.Add(this.tabPageFileTypes);
            this.tabControl1.Controls.Add(this.tabPageAdvanced);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.groupBox3);
            this.tabPageGeneral.Controls.Add(this.groupBox10);
            this.tabPageGeneral.Controls.Add(this.groupBox8);
            resources.ApplyResources(this.tabPageGeneral, "tabPageGeneral");
            this.tabPageGeneral.Name = "tabPageGeneral";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.numCount);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // numCount
            // 
            resources.ApplyResources(this.numCount, "numCount");
            this.numCount.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.numCount.Name = "numCount";
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this._cbUseDCC);
            this.groupBox10.Controls.Add(this._lbScheduler);
            this.groupBox10.Controls.Add(this._tbScheduler);
            this.groupBox10.Controls.Add(this.label15);
            this.groupBox10.Controls.Add(this._tbPort);
            resources.ApplyResources(this.groupBox10, "groupBox10");
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.TabStop = false;
            // 
            // _cbUseDCC
            // 
            resources.ApplyResources(this._cbUseDCC, "_cbUseDCC");
            this._cbUseDCC.Name = "_cbUseDCC";
            this._cbUseDCC.UseVisualStyleBackColor = true;
            this._cbUseDCC.CheckedChanged += new System.EventHandler(this._cbUseDCC_CheckedChanged);
            // 
            // _lbScheduler
            // 
            resources.ApplyResources(this._lbScheduler, "_lbScheduler");
            this._lbScheduler.Name = "_lbScheduler";
            // 
            // _tbScheduler
            // 
            resources.ApplyResources(this._tbScheduler, "_tbScheduler");
            this._tbScheduler.Name = "_tbScheduler";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // _tbPort
            // 
            resources.ApplyResources(this._tbPort, "_tbPort");
            this._tbPort.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this._tbPort.Name = "_tbPort";
            this._tbPort.Value = new decimal(new int[] {
            8108,
            0,
            0,
            0});
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.label12);
            this.groupBox8.Controls.Add(this.cmbOCRLanguage);
            this.groupBox8.Controls.Add(this.chkOCRDecolumnize);
            this.groupBox8.Controls.Add(this.chkOCRAutoOrient);
            this.groupBox8.Controls.Add(this._bnConfigure);
            this.groupBox8.Controls.Add(this.label14);
            this.groupBox8.Controls.Add(this.cmbOCRPriority);
            resources.ApplyResources(this.groupBox8, "groupBox8");
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.TabStop = false;
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // cmbOCRLanguage
            // 
            this.cmbOCRLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cmbOCRLanguage, "cmbOCRLanguage");
            this.cmbOCRLanguage.Name = "cmbOCRLanguage";
            this.cmbOCRLanguage.Sorted = true;
            // 
            // chkOCRDecolumnize
            // 
            resources.ApplyResources(this.chkOCRDecolumnize, "chkOCRDecolumnize");
            this.chkOCRDecolumnize.Name = "chkOCRDecolumnize";
            // 
            // chkOCRAutoOrient
            // 
            resources.ApplyResources(this.chkOCRAutoOrient, "chkOCRAutoOrient");
            this.chkOCRAutoOrient.Name = "chkOCRAutoOrient";
            this.chkOCRAutoOrient.CheckedChanged += new System.EventHandler(this.chkOCRAutoOrient_CheckedChanged);
            // 
            // _bnConfigure
            // 
            resources.ApplyResources(this._bnConfigure, "_bnConfigure");
            this._bnConfigure.Name = "_bnConfigure";
            this._bnConfigure.UseVisualStyleBackColor = true;
            this._bnConfigure.Click += new System.EventHandler(this._bnConfigure_Click);
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // cmbOCRPriority
            // 
            this.cmbOCRPriority.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOCRPriority.FormattingEnabled = true;
            this.cmbOCRPriority.Items.AddRange(new object[] {
            resources.GetString("cmbOCRPriority.Items"),
            resources.GetString("cmbOCRPriority.Items1"),
            resources.GetString("cmbOCRPriority.Items2")});
            resources.ApplyResources(this.cmbOCRPriority, "cmbOCRPriority");
            this.cmbOCRPriority.Name = "cmbOCRPriority";
            // 
            // tabPageFileTypes
            // 
            this.tabPageFileTypes.Controls.Add(this.groupBox4);
            this.tabPageFileTypes.Controls.Add(this.groupBox5);
            this.tabPageFileTypes.Controls.Add(this.groupBox6);
            resources.ApplyResources(this.tabPageFileTypes, "tabPageFileTypes");
            this.tabPageFileTypes.Name = "tabPageFileTypes";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.label6);
            this.groupBox4.Controls.Add(this.chkLstImageExtensions);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // chkLstImageExtensions
            // 
            this.chkLstImageExtensions.CheckOnClick = true;
            this.chkLstImageExtensions.Items.AddRange(new object[] {
            resources.GetString("chkLstImageExtensions.Items"),
            resources.GetString("chkLstImageExtensions.Items1"),
            resources.GetString("chkLstImageExtensions.Items2"),
            resources.GetString("chkLstImageExtensions.Items3"),
            resources.GetString("chkLstImageExtensions.Items4"),
            resources.GetString("chkLstImageExtensions.Items5"),
            resources.GetString("chkLstImageExtensions.Items6"),
            resources.GetString("chkLstImageExtensions.Items7")});
            resources.ApplyResources(this.chkLstImageExtensions, "chkLstImageExtensions");
            this.chkLstImageExtensions.Name = "chkLstImageExtensions";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label5);
            this.groupBox5.Controls.Add(this.lstTextExtensions);
            this.groupBox5.Controls.Add(this.btnAddTextExtension);
            this.groupBox5.Controls.Add(this.btnRemoveTextExtension);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // lstTextExtensions
            // 
            resources.ApplyResources(this.lstTextExtensions, "lstTextExtensions");
            this.lstTextExtensions.Name = "lstTextExtensions";
            this.lstTextExtensions.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstTextExtensions.Sorted = true;
            this.lstTextExtensions.SelectedIndexChanged += new System.EventHandler(this.lstTextExtensions_SelectedIndexChanged);
            // 
            // btnAddTextExtension
            // 
            resources.ApplyResources(this.btnAddTextExtension, "btnAddTextExtension");
            this.btnAddTextExtension.Name = "btnAddTextExtension";
            this.btnAddTextExtension.Click += new System.EventHandler(this.btnAddTextExtension_Click);
            // 
            // btnRemoveTextExtension
            // 
            resources.ApplyResources(this.btnRemoveTextExtension, "btnRemoveTextExtension");
            this.btnRemoveTextExtension.Name = "btnRemoveTextExtension";
            this.btnRemoveTextExtension.Click += new System.EventHandler(this.btnRemoveTextExtension_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.chkListFiles);
            this.groupBox6.Controls.Add(this.chkXmlFiles);
            this.groupBox6.Controls.Add(this.chkBriefcaseFiles);
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            // 
            // chkListFiles
            // 
            resources.ApplyResources(this.chkListFiles, "chkListFiles");
            this.chkListFiles.Name = "chkListFiles";
            // 
            // chkXmlFiles
            // 
            resources.ApplyResources(this.chkXmlFiles, "chkXmlFiles");
            this.chkXmlFiles.Name = "chkXmlFiles";
            // 
            // chkBriefcaseFiles
            // 
            resources.ApplyResources(this.chkBriefcaseFiles, "chkBriefcaseFiles");
            this.chkBriefcaseFiles.Name = "chkBriefcaseFiles";
            // 
            // tabPageAdvanced
            // 
            this.tabPageAdvanced.Controls.Add(this.chkEnableParallelMode);
            this.tabPageAdvanced.Controls.Add(this.groupBoxThreadCount);
            this.tabPageAdvanced.Controls.Add(this.groupBox1);
            this.tabPageAdvanced.Controls.Add(this.groupBox2);
            this.tabPageAdvanced.Controls.Add(this.groupBox9);
            this.tabPageAdvanced.Controls.Add(this.chkTruncateLongValues);
            resources.ApplyResources(this.tabPageAdvanced, "tabPageAdvanced");
            this.tabPageAdvanced.Name = "tabPageAdvanced";
            // 
            // chkEnableParallelMode
            // 
            resources.ApplyResources(this.chkEnableParallelMode, "chkEnableParallelMode");
            this.chkEnableParallelMode.Name = "chkEnableParallelMode";
            this.chkEnableParallelMode.UseVisualStyleBackColor = true;
            // 
            // groupBoxThreadCount
            // 
            this.groupBoxThreadCount.Controls.Add(this.numThreadCount);
            resources.ApplyResources(this.groupBoxThreadCount, "groupBoxThreadCount");
            this.groupBoxThreadCount.Name = "groupBoxThreadCount";
            this.groupBoxThreadCount.TabStop = false;
            // 
            // numThreadCount
            // 
            resources.ApplyResources(this.numThreadCount, "numThreadCount");
            this.numThreadCount.Maximum = new decimal(new int[] {
            2147483,
            0,
            0,
            0});
            this.numThreadCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numThreadCount.Name = "numThreadCount";
            this.numThreadCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.label13);
            this.groupBox9.Controls.Add(this.txtExceptionFolder);
            resources.ApplyResources(this.groupBox9, "groupBox9");
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.TabStop = false;
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // txtExceptionFolder
            // 
            resources.ApplyResources(this.txtExceptionFolder, "txtExceptionFolder");
            this.txtExceptionFolder.Name = "txtExceptionFolder";
            // 
            // chkTruncateLongValues
            // 
            resources.ApplyResources(this.chkTruncateLongValues, "chkTruncateLongValues");
            this.chkTruncateLongValues.Name = "chkTruncateLongValues";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // OptionsDlg
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnHelp);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsDlg";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.OptionsDlg_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numInterval)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numMinFileAge)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numCount)).EndInit();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._tbPort)).EndInit();
            this.groupBox8.ResumeLayout(false);
            this.tabPageFileTypes.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.tabPageAdvanced.ResumeLayout(false);
            this.tabPageAdvanced.PerformLayout();
            this.groupBoxThreadCount.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numThreadCount)).EndInit();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        /// <summary>
        /// Replaces the resource-applied texts with DialogResources strings. It must run after
        /// InitializeComponent, which would otherwise overwrite them.
        /// </summary>
        private void InitializeStrings()
        {
            this.Text = DialogResources.OptionsDlg_Title;
            _bnConfigure.Text = DialogResources.OptionsDlg_Btn_Configure;
            _cbUseDCC.Text = DialogResources.OptionsDlg_Chk_UseDCC;
            _lbScheduler.Text = DialogResources.OptionsDlg_Label_Scheduler;
            btnAddTextExtension.Text = DialogResources.OptionsDlg_Btn_Add;
            btnCancel.Text = DialogResources.Btn_Cancel_Content;
            btnHelp.Text = DialogResources.Btn_Help_Content;
            btnOK.Text = DialogResources.Btn_OK_Content;
            btnRemoveTextExtension.Text = DialogResources.OptionsDlg_Btn_Remove;
            chkBriefcaseFiles.Text = DialogResources.OptionsDlg_Chk_BriefcaseFiles;
            chkListFiles.Text = DialogResources.OptionsDlg_Chk_ListFiles;
            chkOCRAutoOrient.Text = DialogResources.OptionsDlg_Chk_OCRAutoOrient;
            chkOCRDecolumnize.Text = DialogResources.OptionsDlg_Chk_OCRDecolumnize;
            chkTruncateLongValues.Text = DialogResources.OptionsDlg_Chk_TruncateLongValues;
            chkXmlFiles.Text = DialogResources.OptionsDlg_Chk_XmlFiles;
            groupBox1.Text = DialogResources.OptionsDlg_Group1;
            groupBox10.Text = DialogResources.OptionsDlg_Group10;
            groupBox2.Text = DialogResources.OptionsDlg_Group2;
            groupBox3.Text = DialogResources.OptionsDlg_Group3;
            groupBox4.Text = DialogResources.OptionsDlg_Group4;
            groupBox5.Text = DialogResources.OptionsDlg_Group5;
            groupBox6.Text = DialogResources.OptionsDlg_Group6;
            groupBox8.Text = DialogResources.OptionsDlg_Group8;
            groupBox9.Text = DialogResources.OptionsDlg_Group9;
            groupBoxThreadCount.Text = DialogResources.OptionsDlg_Group_ThreadCount;
            chkEnableParallelMode.Text = DialogResources.OptionsDlg_Chk_ParallelMode;
            label12.Text = DialogResources.OptionsDlg_Label12;
            label13.Text = DialogResources.OptionsDlg_Label13;
            label14.Text = DialogResources.OptionsDlg_Label14;
            label15.Text = DialogResources.OptionsDlg_Label15;
            label2.Text = DialogResources.OptionsDlg_Label2;
            label3.Text = DialogResources.OptionsDlg_Label3;
            label5.Text = DialogResources.OptionsDlg_Label5;
            label6.Text = DialogResources.OptionsDlg_Label6;
            label7.Text = DialogResources.OptionsDlg_Label7;
            label8.Text = DialogResources.OptionsDlg_Label8;
            label9.Text = DialogResources.OptionsDlg_Label9;
            tabPageAdvanced.Text = DialogResources.OptionsDlg_TabAdvanced;
            tabPageFileTypes.Text = DialogResources.OptionsDlg_TabFileTypes;
            tabPageGeneral.Text = DialogResources.OptionsDlg_TabGeneral;

            //Ocr priority choice list.
            cmbOCRPriority.Items.Clear();
            // The order speed, balance, accuracy matters: the selected index is stored directly as
            // Ocr_Optimization and restored by index. Speed is 0, balance 1 and accuracy 2.
            cmbOCRPriority.Items.AddRange(new string[]{
                DialogResources.OptionsDlg_ComboBox_OCRPrioritySpeed,
                DialogResources.OptionsDlg_ComboBox_OCRPriorityBalance,
                DialogResources.OptionsDlg_ComboBox_OCRPriorityAccuracy});
        }

        



		/// <summary>
		/// Copies stored values into the controls, then builds the OCR lists. If the settings
		/// cannot be loaded, only the count and the OCR lists are filled, and every other control
		/// keeps its start-up value.
		/// </summary>
		private void OptionsDlg_Load(object sender, System.EventArgs e)
		{
            // May return null. The OK and Configure handlers note that the loader itself reports
            // why the settings could not be read.
            Settings settings = SettingsUtil.SafelyLoadSettings();

            // Loaded independently of the settings object, so the count field is filled even when
            // settings is null.
            strOriginalCount = Persistence.LoadCount();
            numCount.Text = strOriginalCount;
            numThreadCount.Enabled = true;

            if(null != settings)
			{
                // If this changes the checkbox, its CheckedChanged handler already runs here. It
                // loads the settings again and builds the language list once, before
                // LoadOCRSettings rebuilds it below.
                _cbUseDCC.Checked = settings.UseDccOcr;
                _tbScheduler.Text = settings.DccOcrSettings.SchedulerName;
                _tbPort.Text = Convert.ToString(settings.DccOcrSettings.PortNumber);
                // The scheduler and port fields are editable only while DCC is checked. The same
                // rule is applied again in _cbUseDCC_CheckedChanged.
                _tbScheduler.Enabled = _tbPort.Enabled = _cbUseDCC.Checked;

                chkListFiles.Checked = settings.bImportListFiles;
                chkXmlFiles.Checked = settings.bImportXmlFiles;
                chkBriefcaseFiles.Checked = settings.bImportBriefcaseFiles;
                chkTruncateLongValues.Checked = settings.bTruncateLongValues;
                txtExceptionFolder.Text = settings.exceptionFolder;
                chkEnableParallelMode.Checked = settings.bParallelMode;

                // Stored extensions have no dot. Each is shown in UI form, for example "txt"
                // becomes ".txt", and the sorted list box orders them.
                foreach(string ext in settings.scTextExtensions)
				{
                    // string converts the reg string (eg. txt) to ui string (eg. .txt).
                    string uistring = ConvertToUIString(ext);
                    lstTextExtensions.Items.Add(uistring);
                }

                foreach(string ext in settings.scImageExtensions)
				{
                    // string converts the reg string (eg. tif) to ui string (eg. .tif).
                    string uistring = ConvertToUIString(ext);

                    // FindStringExact ignores case. A stored extension that matches a predefined
                    // item just checks that item. Any other extension is appended as a checked
                    // item in its lowercased stored form; ConvertToRegistryString strips leading
                    // dots on save, so both forms are saved the same way.
                    int index = chkLstImageExtensions.FindStringExact(uistring);
                    if(index >= 0)
                        chkLstImageExtensions.SetItemChecked(index, true);
					else
                        chkLstImageExtensions.Items.Add(ext.ToLower(), true);
                }

                // Only the upper bound is clamped to the control's maximum. For example, a stored
                // 5000000 is shown as 2147483.
                numInterval.Value = settings.lInterval > numInterval.Maximum ? numInterval.Maximum : (decimal)settings.lInterval;
                numMinFileAge.Value = (decimal)settings.lMinimumAge;
                // A stored thread count below 1 means "not set", and the processor count is shown
                // instead. For example, 0 on an 8-core machine displays 8.
                numThreadCount.Value = (decimal)(settings.lImportThreadCount < 1 ? Environment.ProcessorCount : settings.lImportThreadCount);
            }

            //*****load ocr configurations*****
            LoadOCRSettings(settings, null != settings && settings.UseDccOcr);
        }

        //load Ocr settings
        void LoadOCRSettings(Settings settings, bool useDcc)
        {
            // Re-enables every OCR control and sets _enableOCR at the start. This way a failure
            // from an earlier call does not stay in effect if this call succeeds.
            _enableOCR = true;
            chkOCRDecolumnize.Enabled = true;
            chkOCRAutoOrient.Enabled = true;
            cmbOCRPriority.Enabled = true;
            cmbOCRLanguage.Enabled = true;
            _bnConfigure.Enabled = true;

            // Any exception while building the language list goes to the catch below. That path
            // leaves the dialog usable with OCR options disabled instead of failing the load.
            try
            {
                UpdateOCRLanguageList(settings, useDcc);

                // Rebuilds the priority items in the same speed, balance, accuracy order as
                // InitializeStrings, so stored indexes keep their meaning.
                cmbOCRPriority.Items.Clear();
                cmbOCRPriority.Items.AddRange(new string[]{
                DialogResources.OptionsDlg_ComboBox_OCRPrioritySpeed,
                DialogResources.OptionsDlg_ComboBox_OCRPriorityBalance,
                DialogResources.OptionsDlg_ComboBox_OCRPriorityAccuracy});
            }
            catch (Exception)
            {
                // Both combos receive a single placeholder item with an empty Value. _enableOCR is
                // cleared below, so that empty value is never written to Ocr_Language.
                cmbOCRLanguage.DisplayMember = "Display";
                cmbOCRLanguage.ValueMember = "Value";
                cmbOCRLanguage.Items.Clear();
                // The not-available text is passed through ConvertToCurrentLanguage, which changes
                // it only if it happens to match a language key.
                cmbOCRLanguage.Items.Add(new AddValue(ConvertToCurrentLanguage(ResMan.GetString("STR_NOT_AVAILABLE")), string.Empty));
                cmbOCRLanguage.SelectedItem = cmbOCRLanguage.Items[0];

                cmbOCRPriority.DisplayMember = "Display";
                cmbOCRPriority.ValueMember = "Value";
                cmbOCRPriority.Items.Clear();
                cmbOCRPriority.Items.Add(new AddValue(ConvertToCurrentLanguage(ResMan.GetString("STR_NOT_AVAILABLE")), string.Empty));
                cmbOCRPriority.SelectedItem = cmbOCRPriority.Items[0];
                // Clearing this flag tells btnOK_Click and _bnConfigure_Click to skip the OCR
                // fields. It is the only case in which the early return below is taken.
                _enableOCR = false;

                chkOCRDecolumnize.Enabled = false;
                chkOCRAutoOrient.Enabled = false;
                cmbOCRPriority.Enabled = false;
                cmbOCRLanguage.Enabled = false;
                _bnConfigure.Enabled = false;
                return;
            }

            // UpdateOCRLanguageList has already tried to select the stored language. This block
            // also restores priority, decolumnize and enhancement, and selects the language again.
            if (null != settings)
            {
                try
                {
                    // Ocr_Optimization is used directly as the item index. A value outside -1..2
                    // makes SelectedIndex throw. The catch below reports it, and the remaining
                    // assignments in this block are skipped.
                    cmbOCRPriority.SelectedIndex = settings.DccOcrSettings.Ocr_Optimization;
                    // FindString matches a display text that starts with the converted name,
                    // ignoring case. The stored name is converted first, because the list shows
                    // localized names.
                    int idx = cmbOCRLanguage.FindString(ConvertToCurrentLanguage(settings.DccOcrSettings.Ocr_Language));
                    if(-1 != idx)
                    { // if idx is -1,it means can't find the string_ocr_language, just use the default value.For example,when you install chinese language pack under
                      //english os, you should have a mixed views.
                        cmbOCRLanguage.SelectedIndex = idx;
                    }
                    chkOCRDecolumnize.Checked = settings.DccOcrSettings.Ocr_Decolumnize;
                    chkOCRAutoOrient.Checked = settings.DccOcrSettings.Ocr_PerformImageEnhancement;
                    // Mirrors chkOCRAutoOrient_CheckedChanged, which may not fire if the checkbox
                    // value did not change.
                    _bnConfigure.Enabled = chkOCRAutoOrient.Checked;
                }
                catch (Exception ex)
                {
                    MessageBoxUtil.ShowMessage(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Lowercases the value and adds one leading dot if it is missing. For example, "TIF"
        /// becomes ".tif" and ".Txt" becomes ".txt". Null and empty strings are returned as they
        /// are.
        /// </summary>
        private string ConvertToUIString(string regString)
        {
            if (string.IsNullOrEmpty(regString))
            {
                return regString;
            }

            string re = regString.ToLower();

            if (!re.StartsWith("."))
            {
                re = re.Insert(0, ".");
            }

            return re;
        }

        /// <summary>
        /// Lowercases the value and removes all leading dots. For example, ".TXT" becomes "txt" and
        /// "..abc" becomes "abc". Null and empty strings are returned as they are.
        /// </summary>
        private string ConvertToRegistryString(string uiString)
        {
            if (string.IsNullOrEmpty(uiString))
            {
                return uiString;
            }

            return uiString.ToLower().TrimStart(new char[] { '.' });
        }

        /// <summary>
        /// Starts from a freshly loaded settings object, not from a copy kept since Load. Values
        /// this dialog does not show keep their stored state, including image cleanup options
        /// already saved by _bnConfigure_Click. Errors leave the dialog open; only a complete save
        /// sets DialogResult.OK.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            Settings settings = SettingsUtil.SafelyLoadSettings();
            // The loader has already shown why the settings could not be read.
            if (null == settings)
            {
                return;
            }
            // Re-read so the change test compares against the currently stored count, not the
            // value seen at load.
            strOriginalCount = Persistence.LoadCount();

            DCCOcrSettings dccocrsettings = new DCCOcrSettings();
            // Stored as the raw index (0 speed, 1 balance, 2 accuracy). It is written even when
            // OCR is unavailable; the placeholder priority item is then at index 0.
            settings.DccOcrSettings.Ocr_Optimization = cmbOCRPriority.SelectedIndex;

            settings.lInterval = (long)numInterval.Value;
            settings.lMinimumAge = (long)numMinFileAge.Value;
            settings.lImportThreadCount = (int) numThreadCount.Value;

            // Both extension collections are cleared and rebuilt only from what the dialog shows.
            // The text list is saved in the list box's sorted order.
            settings.scTextExtensions.Clear();

            foreach(string ext in lstTextExtensions.Items)
			{
                // Get the registry format of file type.
                string regString = ConvertToRegistryString(ext);
                settings.scTextExtensions.Add(regString);
            }

            settings.scImageExtensions.Clear();
            // Only checked image items are saved, so unchecking a predefined type removes it from
            // the stored list.
            for(int i = 0; i < chkLstImageExtensions.Items.Count; i++)
			{
                if(chkLstImageExtensions.GetItemChecked(i))
				{
                    // Get the registry format of file type.
                    string regString = ConvertToRegistryString(chkLstImageExtensions.Items[i].ToString());

                    settings.scImageExtensions.Add(regString);
                }
            }

            settings.bImportListFiles = chkListFiles.Checked;
            settings.bImportXmlFiles = chkXmlFiles.Checked;
            settings.bImportBriefcaseFiles = chkBriefcaseFiles.Checked;
            settings.bTruncateLongValues = chkTruncateLongValues.Checked;
            settings.bParallelMode = chkEnableParallelMode.Checked;

            // OCR language and options are copied only when the OCR lists loaded successfully.
            // Otherwise the stored values are kept rather than overwritten with the placeholder.
            if (_enableOCR)
            {
                // If no language is selected, for example because the stored one was not found in
                // the list, the stored Ocr_Language is kept. The cast holds because every method
                // that fills this combo adds AddValue items.
                if (cmbOCRLanguage.Items.Count > 0 && cmbOCRLanguage.SelectedIndex != -1)
                {
                    settings.DccOcrSettings.Ocr_Language = ((AddValue)cmbOCRLanguage.SelectedItem).Value;
                }
                settings.DccOcrSettings.Ocr_Decolumnize = chkOCRDecolumnize.Checked;
                settings.DccOcrSettings.Ocr_PerformImageEnhancement = chkOCRAutoOrient.Checked;
            }
            // The DCC switch, scheduler and port are saved whether or not OCR loaded.
            settings.UseDccOcr = _cbUseDCC.Checked;
            settings.DccOcrSettings.SchedulerName = _tbScheduler.Text;
            settings.DccOcrSettings.PortNumber = Convert.ToInt32(_tbPort.Value);
            settings.exceptionFolder = txtExceptionFolder.Text;

            // Check if DCC is still available.
            try
            {
                // When DCC is enabled, the scheduler and port are checked before anything is
                // saved. If the check throws, its message is shown and the method returns, so
                // nothing is written and the dialog stays open.
                if (settings.UseDccOcr)
                {
                    DCCHelpers dccHelpers = new DCCHelpers(settings.DccOcrSettings.SchedulerName, settings.DccOcrSettings.PortNumber);
                    dccHelpers.CheckIfDpsAvailableAndCanDoOcr();
                }
            }
            catch (System.Exception ex)
            {
                MessageBoxUtil.ShowMessage(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
		
            try
            {
                // HadChanges starts from Save's result; a changed count forces it to true below.
                HadChanges = settings.Save();

                // Plain string comparison, so any text difference counts as a change, even between
                // equal numbers such as "5" and "05".
                if(numCount.Text != strOriginalCount)
                {
                    Persistence.SaveCount(numCount.Text);
                    HadChanges = true;
                }

                // Setting DialogResult closes the modal dialog. This is the only place the OK
                // button closes it.
                DialogResult = DialogResult.OK;
            }
			catch(Exception ex)
			{
                // The localized error text gets the exception message appended in parentheses when
                // that message is not empty. The dialog stays open so the user can retry or
                // cancel.
                string errMsg = ResMan.GetString("ErrorSaveSettings");
                if (ex.Message != null && ex.Message != "")
                {
                    errMsg += " (" + ex.Message + ")";
                }

                MessageBoxUtil.ShowMessage(this, errMsg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Opens the add dialog and ignores an empty result. Duplicates are rejected by a
        /// case-insensitive comparison with the existing items as they appear in the list. An
        /// accepted entry is kept in the form the add dialog returned; it is converted to stored
        /// form only on OK.
        /// </summary>
        private void btnAddTextExtension_Click(object sender, System.EventArgs e)
        {
            AddTextExtensionDlg dlg = new AddTextExtensionDlg();
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                if (dlg.strTextExtension.Length > 0)
                {
                    bool bFound = false;
                    foreach (string s in lstTextExtensions.Items)
                    {
                        if (string.Compare(s, dlg.strTextExtension, true) == 0)
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        lstTextExtensions.Items.Add(dlg.strTextExtension);
                    }
                    else
                    {
                        MessageBoxUtil.ShowMessage(this, ResMan.GetString("ExtensionAlreadyExists"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            // Runs whether or not anything was added, so the Remove button's state always matches
            // the current selection.
            UpdateTextExtensionButtons();
        }
            
        /// <summary>
        /// The list allows multiple selection. Each removal makes SelectedIndex point to the next
        /// remaining selected item, so the loop ends only when no selected items remain.
        /// </summary>
        private void btnRemoveTextExtension_Click(object sender, System.EventArgs e)
        {
            while(lstTextExtensions.SelectedIndex >= 0)
                lstTextExtensions.Items.RemoveAt(lstTextExtensions.SelectedIndex);
            UpdateTextExtensionButtons();
        }

        /// <summary>
        /// Keeps the Remove button in step with the selection.
        /// </summary>
        private void lstTextExtensions_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateTextExtensionButtons();
        }

        /// <summary>
        /// Remove is enabled only while at least one item is selected.
        /// </summary>
        private void UpdateTextExtensionButtons()
        {   
            btnRemoveTextExtension.Enabled = lstTextExtensions.SelectedIndex >= 0;
        }

        /// <summary>
        /// Opens the online help page for the options dialog.
        /// </summary>
        private void btnHelp_Click(object sender, System.EventArgs e)
        {
            OnlineHelpUtil.OpenHelp(OnlineHelpPage.Options);
        }

        /// <summary>
        /// Loads a fresh settings object and lets the image cleanup dialog edit its DCC OCR
        /// settings. On OK, it writes the whole object at once through Persistence.SaveSettings,
        /// independent of this dialog's OK or Cancel. Unsaved edits made elsewhere in this dialog
        /// are not included in that save, because the object was loaded fresh.
        /// </summary>
        private void _bnConfigure_Click(object sender, System.EventArgs e)
        {
            Settings settings = SettingsUtil.SafelyLoadSettings();
            // The loader has already shown why the settings could not be read.
            if (null == settings)
            {
                return;
            }

            using (ImageCleanupOptionsDlg dlg = new ImageCleanupOptionsDlg(settings.DccOcrSettings))
            {
                if (DialogResult.OK == dlg.ShowDialog(this))
                {
                    try
                    {
                        // Nothing is written while OCR is marked unavailable. The image cleanup
                        // changes are then lost when that dialog closes.
                        if (_enableOCR)
                        {
                            Persistence.SaveSettings(settings);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Uses the same message format as btnOK_Click: the localized text plus the
                        // exception message in parentheses.
                        string errMsg = ResMan.GetString("ErrorSaveSettings");
                        if (ex.Message != null && ex.Message != "")
                        {
                            errMsg += " (" + ex.Message + ")";
                        }

                        MessageBoxUtil.ShowMessage(this, errMsg, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Also runs when OptionsDlg_Load sets Checked programmatically. It enables the scheduler
        /// and port fields to match the checkbox, then rebuilds the language list from freshly
        /// loaded settings. The list's source depends on the new checkbox state.
        /// </summary>
        private void _cbUseDCC_CheckedChanged(object sender, EventArgs e)
        {
            _tbScheduler.Enabled = _tbPort.Enabled = _cbUseDCC.Checked;

            Settings settings = SettingsUtil.SafelyLoadSettings();

            try
            {
                // Failures are only reported here. Unlike LoadOCRSettings, this handler does not
                // disable the OCR controls or clear _enableOCR.
                UpdateOCRLanguageList(settings, _cbUseDCC.Checked);
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ShowMessage(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The Configure button is usable only while image enhancement is checked.
        /// </summary>
        private void chkOCRAutoOrient_CheckedChanged(object sender, EventArgs e)
        {
            _bnConfigure.Enabled = chkOCRAutoOrient.Checked;
        }

        /// <summary>
        /// Rebuilds the language combo from one of two sources: the local engine's supported
        /// languages when DCC is off or settings is null, and the ocrnames keys when DCC is on. The
        /// DCC list is empty if the map was not filled. Each item shows the localized name, and its
        /// Value keeps the source name, which is what gets stored. After Clear nothing is selected;
        /// the stored language is reselected only if a display text starting with its localized
        /// name is found.
        /// </summary>
        private void UpdateOCRLanguageList(Settings settings, bool useDcc)
        {
            if (null == settings || !useDcc)
            {
                cmbOCRLanguage.DisplayMember = "Display";
                cmbOCRLanguage.ValueMember = "Value";
                cmbOCRLanguage.Items.Clear();
                foreach (string language in OcrEngineHelper.GetSupportedLanguages())
                {
                    cmbOCRLanguage.Items.Add(new AddValue(ConvertToCurrentLanguage(language), language));
                }
            }
            else
            {
                cmbOCRLanguage.DisplayMember = "Display";
                cmbOCRLanguage.ValueMember = "Value";
                cmbOCRLanguage.Items.Clear();
                foreach (string language in ocrnames.Keys)
                {
                    cmbOCRLanguage.Items.Add(new AddValue(ConvertToCurrentLanguage(language),language));
                }
            }

            // Clearing the items removes the previous selection. If the stored language is not
            // found here, SelectedIndex stays -1 and btnOK_Click keeps the stored value.
            if (null != settings)
            {
                try
                {
                    int idx = cmbOCRLanguage.FindString(ConvertToCurrentLanguage(settings.DccOcrSettings.Ocr_Language));
                    if (-1 != idx)
                    { // if idx is -1,it means can't find the string_ocr_language, just use the default value.
                       //For example, when you install chinese language pack under english os, you should have a mixed views.
                        cmbOCRLanguage.SelectedIndex = idx;
                    }
                }
                catch (Exception ex)
                {
                    MessageBoxUtil.ShowMessage(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Pair of display text and stored value used for the OCR combo items. The combos'
        /// DisplayMember and ValueMember name these two properties, and both are fixed at
        /// construction.
        /// </summary>
        public class AddValue
        {
            public AddValue(string Display, string Value)
            {
                m_Display = Display;
                m_Value = Value;
            }
            private string m_Display;
            public string Display
            {
                get { return m_Display; }
            }
            private string m_Value;
            public string Value
            {
                get { return m_Value; }
            }
        }
	}
}
