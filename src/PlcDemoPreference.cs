using System;

namespace PlcKit
{
	/// <summary>
	/// Demo connections have no extra settings, so the page adds no controls beyond the base page.
	/// </summary>
	public class PlcDemoPreference : PlcPreference
	{
		private System.ComponentModel.IContainer components = null;

		public PlcDemoPreference()
		{
			InitializeComponent();
		}

		private void PlcDemoPreference_Load(object sender, EventArgs e)
		{
			
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PlcDemoPreference
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PlcDemoPreference";
            this.Load += new System.EventHandler(this.PlcDemoPreference_Load);
            this.ResumeLayout(false);

		}
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
	}
}
