using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace was.controls
{
    public class TextBoxWithHint : TextBox
    {
        private System.ComponentModel.IContainer components = null;

        private string _hint;
        private Boolean _isHinting;

        public TextBoxWithHint()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        //
        // PUBLIC METHODS
        //
        // --------------------------
        public string Hint
        {
            get
            {
                return _hint;
            }
            set
            {
                _hint = value;
                // Setting the hint shows it at once, even over text already entered.
                _setHint();
            }
        }
        
        public void ClearToHint()
        {
            // Clearing first leaves the box empty when no hint is set.
            this.Text = "";
            this._setHint();
        }
        // --------------------------
        //
        // Bypass _isHinting flag; Set text and change the color to black
        //
        public void SetText(string text)
        {
            this.Text = text;
            // Black must be set here, or the focus handler would later treat this text as a hint
            // and clear it.
            this.ForeColor = Color.Black;
            this._isHinting = false;
        }

        //
        // Return the text of the control unless it is a hint
        //
        public string GetText()
        {
            // Text the user typed that equals the hint is also returned as empty.
            if (this.Text == this._hint)
                return "";
            else
                return this.Text;
        }

        //
        // PRIVATE METHODS
        //
        //
        // Clear the Hint by setting the forecolor to black
        //
        private void _clearHint()
        {
            this.ForeColor = Color.Black;
        }
        //
        // Event on received focus; if the hint is showing (gray forecolor), set the text box
        // to blank; the forecolor becomes black.
        //
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // The gray fore color is what marks the hint as showing, so text the user typed is
            // never cleared here because it is black.
            if (base.ForeColor == Color.Gray)
                this.Text = "";

            this.ForeColor = Color.Black;
        }
        //
        // When leaving focus, show the hint if the control is empty
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Only a fully empty box gets the hint back; whitespace counts as entered text.
            if (this.Text.Length == 0)
                _setHint();
            else
                _isHinting = false;
        }

        private void _setHint()
        {
            // if no hint string was set, get out of here.
            if (string.IsNullOrEmpty(_hint))
                return;

            this.ForeColor = Color.Gray;
            Text = _hint;
            _isHinting = true;
        }
    }
}
