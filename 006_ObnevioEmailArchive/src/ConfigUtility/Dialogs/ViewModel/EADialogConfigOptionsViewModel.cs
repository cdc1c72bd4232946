/*
 * Holds the language choice for the options dialog. The constructor reads the stored language from
 * the registry and passes it through GetStandardCulture. The view binds Language to one of the
 * Languages keys, and OK writes the current value back before asking the view to close. Cancel
 * only raises CloseRequested, so an edited Language is dropped, and Help opens this dialog's
 * online help page. Each of the three commands is created on first read, and the same instance is
 * returned afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Obnevio.EmailArchive.ConfigUtility.Commands;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using Obnevio.EmailArchive.ConfigUtility.Utils;
using Obnevio.EmailArchive.ConfigUtility.Wpf;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel
{
    /// <summary>
    /// Backs the configuration options dialog: the display language of this program, saved for the
    /// user on OK and used from the next start.
    /// </summary>
    internal class EADialogConfigOptionsViewModel : EANotifyPropertyChangedBase
    {
        private string _language;
        private MainWindowCommand _okCommand;
        private MainWindowCommand _cancelCommand;
        private MainWindowCommand _helpCommand;

        public EADialogConfigOptionsViewModel()
        {
            // The registry value goes through GetStandardCulture before it is kept, so Language
            // starts from that result rather than the raw stored text.
            _language = LocalizationUtil.GetStandardCulture(LocalizationUtil.GetCurrentLanguageFromRegistry());
        }

        /// <summary>
        /// The languages offered: culture name and display name.
        /// </summary>
        public List<KeyValuePair<string, string>> Languages { get; } = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("ar-SA", NoTranslationResources.STR_DISPLAYNAME_AR_SA),
            new KeyValuePair<string, string>("en-US", NoTranslationResources.STR_DISPLAYNAME_EN_US),
            new KeyValuePair<string, string>("es-CO", NoTranslationResources.STR_DISPLAYNAME_ES_CO),
            new KeyValuePair<string, string>("fr-FR", NoTranslationResources.STR_DISPLAYNAME_FR_FR),
            new KeyValuePair<string, string>("pt-BR", NoTranslationResources.STR_DISPLAYNAME_PT_BR),
            new KeyValuePair<string, string>("zh-CN", NoTranslationResources.STR_DISPLAYNAME_ZH_CN),
            new KeyValuePair<string, string>("zh-HK", NoTranslationResources.STR_DISPLAYNAME_ZH_HK),
        };

        /// <summary>
        /// The chosen culture name.
        /// </summary>
        public string Language
        {
            get { return _language; }
            set
            {
                // Skipping equal values stops a binding that writes back the same culture name
                // from raising PropertyChanged again.
                if (_language != value)
                {
                    _language = value;
                    OnPropertyChanged(nameof(Language));
                }
            }
        }

        public ICommand OKCommand
        {
            get { return _okCommand ?? (_okCommand = new MainWindowCommand(OKAction)); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new MainWindowCommand(() => CloseRequested?.Invoke(this, EventArgs.Empty))); }
        }

        public ICommand HelpCommand
        {
            get { return _helpCommand ?? (_helpCommand = new MainWindowCommand(() => OnlineHelpUtil.OpenHelp(OnlineHelpPage.DialogUtilityConfiguration))); }
        }

        /// <summary>
        /// Asks the view to close.
        /// </summary>
        public event EventHandler CloseRequested;

        private void OKAction()
        {
            // The registry is written before CloseRequested is raised; if the write throws, the
            // close request is never raised.
            LocalizationUtil.SetCurrentLanguageToRegistry(_language);
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
