/*
 * Borderless, screen-centered form whose only content is the splash background image in a 423 by
 * 266 client area; desenhaForm sets it up and the constructor calls it.
 */
#region Using Directives
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace dorderen.GUI
{
    class splash : Form
    {
        public splash()
        {
            desenhaForm();
        }

        public void desenhaForm()
        {
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::dorderen.Properties.Resources.splash;
            this.ClientSize = new System.Drawing.Size(423, 266);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "EVVEREX plugin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EVVEREX plugin";
            // ResumeLayout(false) followed by PerformLayout applies layout once, after all
            // properties are set.
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
    }
}
