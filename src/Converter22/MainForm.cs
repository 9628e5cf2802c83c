/*
 * Supplies shared message-box helpers captioned "es-Builder" and an empty main window with a 330
 * by 278 client area, centered on screen.
 */
namespace Converter22
{
    #region Using Directives

    using System.Drawing;
    using System.Windows.Forms;

    #endregion

    public static class Common
    {
        public static void ShowError(string pMessage)
        {
            MessageBox.Show(pMessage, "es-Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        public static void ShowInfo(string pMessage)
        {
            MessageBox.Show(pMessage, "es-Builder", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Returns DialogResult.OK or DialogResult.Cancel, depending on which button the user
        /// picks.
        /// </summary>
        public static DialogResult ShowQuestion(string pMessage)
        {
            return MessageBox.Show(pMessage, "es-Builder", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }
    }

    public class MainForm : Form
    {
        #region Fields

        /// <summary>
        /// Stays null because InitializeComponent adds no components, so Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructors and Destructors

        public MainForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose call, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(330, 278);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Main Form";
            ResumeLayout(false);
        }

        #endregion

        #endregion
    }
}
