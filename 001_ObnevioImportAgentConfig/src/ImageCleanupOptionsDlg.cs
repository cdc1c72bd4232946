/*
 * Edits the image cleanup options of a DCCOcrSettings object. Load copies each setting into its
 * control, the CheckedChanged handlers enable dependent controls only while their parent option is
 * on, and OK writes every control back into the same object before closing with DialogResult.OK.
 * Cancel writes nothing, so the caller's object changes only on OK.
 */
using System;
using System.Windows.Forms;
using Obnevio.ImportAgent.Config.Utils;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Config
{
    public partial class ImageCleanupOptionsDlg : Form
    {
        /// <summary>
        /// The caller's object. OK edits it in place, and Load reads it only after the constructor
        /// has stored it.
        /// </summary>
        private DCCOcrSettings _settings;

        #region Construct and Destruct

        public ImageCleanupOptionsDlg(DCCOcrSettings settings)
        {
            this.InitializeComponent();
            // Under a right-to-left UI culture the form mirrors itself. RightAlignAllControls also
            // flips the controls inside each group box.
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
                this.RightToLeftLayout = true;
                RightAlignAllControls(this._gbDeskew);
                RightAlignAllControls(this._gbDespeckle);
                RightAlignAllControls(this._gbLineRemoval);
                RightAlignAllControls(this._gbRotate);
            }

            this.InitializeStrings();
            _settings = settings;
        }

        /// <summary>
        /// Mirrors each child's X inside its container and recurses into that child, keeping Y.
        /// With a container 300 wide, a control 100 wide at X 20 moves to 300 - 100 - 20 = 180.
        /// </summary>
        private void RightAlignAllControls(Control container)
        {
            foreach(Control control in container.Controls)
            {
                control.RightToLeft = RightToLeft.Yes;
                control.Location = new System.Drawing.Point(container.Width - control.Size.Width - control.Location.X,control.Location.Y);
                RightAlignAllControls(control);
            }
        }
        #endregion

        private void InitializeStrings()
        {
            this.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Title;
            _bnCancel.Text = Config.LocalResources.DialogResources.Btn_Cancel_Content;
            _bnHelp.Text = Config.LocalResources.DialogResources.Btn_Help_Content;
            _bnOK.Text = Config.LocalResources.DialogResources.Btn_OK_Content;
            _cbDeskew.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Chk_Deskew;
            _cbDespeckle.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Chk_Despeckle;
            _cbHorizonalLineRemoval.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Chk_Horizonal;
            _cbRotateImage.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Chk_RotateImage;
            _cbVerticalLineRemoval.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Chk_Vertical;
            _gbDeskew.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Group_Deskew;
            _gbDespeckle.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Group_Despeckle;
            _gbLineRemoval.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Group_LineRemoval;
            _gbRotate.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Group_Rotate;
            _lbNoiseRemoved.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Label_Noise;
            _lbOrientation.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Label_Orientation;
            _rbAuto.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Rbtn_Auto;
            _rbByThisAmount.Text = Config.LocalResources.DialogResources.ImageCleanupOptionsDlg_Rbtn_ByThisAmount;
        }

        private void ImageCleanupOptionsDlg_Load(object sender, EventArgs e)
        {
            // Deskew
            _cbDeskew.Checked = _settings.Ocr_Deskew;

            // Despeckle
            _cbDespeckle.Checked = _settings.Ocr_Despeckle;
            // The value must lie within the NumericUpDown's Minimum and Maximum, or this
            // assignment throws ArgumentOutOfRangeException.
            _numNoiseRemoved.Value = (decimal)_settings.Ocr_SpeckleSize;

            // Rotate
            _cbRotateImage.Checked = _settings.Ocr_RotateImage;

            // Rotation type 0 means automatic. Any other value means a fixed amount from the
            // three-item combo.
            _rbAuto.Checked = _settings.Ocr_RotationType == 0;
            _rbByThisAmount.Checked = _settings.Ocr_RotationType != 0;
            _rbByThisAmount.AutoSize = true;

            // Turns the type into a combo index: type 1 gives 0, type 3 gives 2, and the modulo
            // wraps type 4 to 0. For type 0 the combo index is left as it is.
            if (_settings.Ocr_RotationType != 0)
                _cmbRotateAmount.SelectedIndex = (_settings.Ocr_RotationType - 1) % 3;

            // Line Removal
            _cbHorizonalLineRemoval.Checked = _settings.Ocr_HorizLineRemoval;
            _cbVerticalLineRemoval.Checked = _settings.Ocr_VertLineRemoval;


            // Enforce settings correctness
            _numNoiseRemoved.Enabled = _cbDespeckle.Checked;
            // The Checked assignments above raise the handlers only when a value actually changes,
            // so the enabled states are recomputed here in every case.
            _rbAuto.Enabled = _rbByThisAmount.Enabled = _cbRotateImage.Checked;
            _cmbRotateAmount.Enabled = _rbByThisAmount.Enabled && _rbByThisAmount.Checked;
        }

        private void _bnOK_Click(object sender, EventArgs e)
        {
            _settings.Ocr_Deskew = _cbDeskew.Checked;

            _settings.Ocr_Despeckle = _cbDespeckle.Checked;
            // Convert.ToInt32 rounds a decimal to the nearest integer, with ties going to even, so
            // 2.5 would be stored as 2.
            _settings.Ocr_SpeckleSize = System.Convert.ToInt32(_numNoiseRemoved.Value);

            _settings.Ocr_RotateImage = _cbRotateImage.Checked;
            // The rotation type is written even when rotation is off. Combo index 0 to 2 becomes
            // type 1 to 3, the reverse of the mapping in Load.
            if (_rbAuto.Checked)
                _settings.Ocr_RotationType = 0;
            else
                _settings.Ocr_RotationType = (_cmbRotateAmount.SelectedIndex % 3) + 1;

            _settings.Ocr_HorizLineRemoval = _cbHorizonalLineRemoval.Checked;
            _settings.Ocr_VertLineRemoval = _cbVerticalLineRemoval.Checked;

            // Set here because, unlike Cancel, the OK button has no DialogResult assigned in the
            // designer.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void _cbDespeckle_CheckedChanged(object sender, EventArgs e)
        {
            _numNoiseRemoved.Enabled = _cbDespeckle.Checked;
        }

        private void _cbRotateImage_CheckedChanged(object sender, EventArgs e)
        {
            _rbAuto.Enabled = _rbByThisAmount.Enabled = _cbRotateImage.Checked;
            _cmbRotateAmount.Enabled = _rbByThisAmount.Enabled && _rbByThisAmount.Checked;
            // Picks the first amount when nothing is selected, so a later OK saves type 1 instead
            // of reading index -1.
            if (_cmbRotateAmount.SelectedIndex == -1)
                _cmbRotateAmount.SelectedIndex = 0;
        }

        private void _rbByThisAmount_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps the two radios opposite. The _rbAuto_CheckedChanged this may raise assigns the
            // same value again, so the events stop there.
            _rbAuto.Checked = !_rbByThisAmount.Checked;
            _cmbRotateAmount.Enabled = _rbByThisAmount.Enabled && _rbByThisAmount.Checked;
            if (_cmbRotateAmount.SelectedIndex == -1)
                _cmbRotateAmount.SelectedIndex = 0;
        }

        private void _rbAuto_CheckedChanged(object sender, EventArgs e)
        {
            // Auto is set from the state of the by-amount radio rather than from its own click,
            // the same as in the handler above.
            _rbAuto.Checked = !_rbByThisAmount.Checked;
            _cmbRotateAmount.Enabled = _rbByThisAmount.Enabled && _rbByThisAmount.Checked;
            if (_cmbRotateAmount.SelectedIndex == -1)
                _cmbRotateAmount.SelectedIndex = 0;
        }

        private void _bnHelp_Click(object sender, EventArgs e)
        {
            OnlineHelpUtil.OpenHelp(OnlineHelpPage.OCRSettings);
        }
    }
}
