namespace PlcKit {
    partial class PlcTableViewCell {
        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlcTableViewCell));
			this.nameLabel = new System.Windows.Forms.Label();
			this.ioTouchDescriptionLabel = new System.Windows.Forms.Label();
			this.startStopButton = new System.Windows.Forms.Button();
			this.statusLabel = new System.Windows.Forms.Label();
			this.plcDescriptionLabel = new System.Windows.Forms.Label();
			this.deleteButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// nameLabel
			// 
			this.nameLabel.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
			this.nameLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.nameLabel.Location = new System.Drawing.Point(30, 9);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(175, 18);
			this.nameLabel.TabIndex = 0;
			this.nameLabel.Text = "label1";
			// 
			// ioTouchDescriptionLabel
			// 
			this.ioTouchDescriptionLabel.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
			this.ioTouchDescriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ioTouchDescriptionLabel.Location = new System.Drawing.Point(30, 33);
			this.ioTouchDescriptionLabel.Name = "ioTouchDescriptionLabel";
			this.ioTouchDescriptionLabel.Size = new System.Drawing.Size(175, 16);
			this.ioTouchDescriptionLabel.TabIndex = 1;
			this.ioTouchDescriptionLabel.Text = "label1";
			// 
			// startStopButton
			// 
			this.startStopButton.Location = new System.Drawing.Point(220, 44);
			this.startStopButton.Name = "startStopButton";
			this.startStopButton.Size = new System.Drawing.Size(80, 23);
			this.startStopButton.TabIndex = 2;
			this.startStopButton.Text = "button1";
			this.startStopButton.UseVisualStyleBackColor = true;
			this.startStopButton.Click += new System.EventHandler(this.startStopButton_Click);
			// 
			// statusLabel
			// 
			this.statusLabel.BackColor = System.Drawing.Color.GreenYellow;
			this.statusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.statusLabel.Location = new System.Drawing.Point(220, 13);
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Size = new System.Drawing.Size(80, 14);
			this.statusLabel.TabIndex = 3;
			this.statusLabel.Text = "CONNECTING";
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// plcDescriptionLabel
			// 
			this.plcDescriptionLabel.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
			this.plcDescriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.plcDescriptionLabel.Location = new System.Drawing.Point(30, 55);
			this.plcDescriptionLabel.Name = "plcDescriptionLabel";
			this.plcDescriptionLabel.Size = new System.Drawing.Size(175, 16);
			this.plcDescriptionLabel.TabIndex = 4;
			this.plcDescriptionLabel.Text = "label1";
			// 
			// deleteButton
			// 
			this.deleteButton.BackColor = System.Drawing.SystemColors.Control;
			this.deleteButton.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.deleteButton.ForeColor = System.Drawing.Color.Black;
			this.deleteButton.Location = new System.Drawing.Point(3, 9);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(20, 20);
			this.deleteButton.TabIndex = 5;
			this.deleteButton.Text = "x";
			this.deleteButton.UseVisualStyleBackColor = false;
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// PlcTableViewCell
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.Controls.Add(this.deleteButton);
			this.Controls.Add(this.plcDescriptionLabel);
			this.Controls.Add(this.statusLabel);
			this.Controls.Add(this.startStopButton);
			this.Controls.Add(this.ioTouchDescriptionLabel);
			this.Controls.Add(this.nameLabel);
			this.Name = "PlcTableViewCell";
			this.Size = new System.Drawing.Size(310, 84);
			this.Load += new System.EventHandler(this.PlcTableViewCell_Load);
			this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.Label ioTouchDescriptionLabel;
		private System.Windows.Forms.Button startStopButton;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label plcDescriptionLabel;
        private System.Windows.Forms.Button deleteButton;
    }
}
