/*
 * Builds a fixed-size error box in code: a bold title label, a wrapping message area and an OK
 * button. SetErrorMessage fills in the texts; OK closes the form with DialogResult.OK when it was
 * opened with ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OdinRepair.Dialog
{
    /// <summary>
    /// Modal error dialog: the title and the message, closed by its OK button.
    /// </summary>
    public class ErrorDialog : Form
    {
        private Label label_Title = new Label();
        private Label label_Message = new Label();
        private Button button_OK = new Button();

        public ErrorDialog()
        {
            this.label_Title.AutoSize = true;
            // The bold font is derived from the form's own font, so it follows whatever font the
            // form has when the constructor runs.
            this.label_Title.Font = new Font(this.Font, FontStyle.Bold);
            this.label_Title.Location = new Point(12, 12);
            this.label_Message.Location = new Point(12, 36);
            // The message label keeps AutoSize off with a fixed 356×90 area, so long text wraps
            // inside it, and text that does not fit is cut off.
            this.label_Message.Size = new Size(356, 90);
            this.button_OK.Text = "确定";
            this.button_OK.DialogResult = DialogResult.OK;
            this.button_OK.Location = new Point(293, 132);
            this.ClientSize = new Size(380, 166);
            this.Controls.Add(this.label_Title);
            this.Controls.Add(this.label_Message);
            this.Controls.Add(this.button_OK);
            // Enter presses OK as well.
            this.AcceptButton = this.button_OK;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Every caller passes false for closeApp and closes the program itself afterwards.
        /// </summary>
        public void SetErrorMessage(string title, string message, bool closeApp)
        {
            // The title goes both to the window caption and to the bold label.
            this.Text = title;
            this.label_Title.Text = title;
            this.label_Message.Text = message;
        }
    }
}
