namespace Attackios
{
    partial class MatchmakingScreen
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.playersListBox = new System.Windows.Forms.ListBox();
            this.serverMessageLabel = new System.Windows.Forms.Label();
            this.readyCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // playersListBox
            // 
            this.playersListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.playersListBox.FormattingEnabled = true;
            this.playersListBox.IntegralHeight = false;
            this.playersListBox.Location = new System.Drawing.Point(8, 64);
            this.playersListBox.Name = "playersListBox";
            this.playersListBox.Size = new System.Drawing.Size(280, 200);
            this.playersListBox.TabIndex = 0;
            // 
            // serverMessageLabel
            // 
            this.serverMessageLabel.AutoSize = true;
            this.serverMessageLabel.Location = new System.Drawing.Point(8, 8);
            this.serverMessageLabel.Name = "serverMessageLabel";
            this.serverMessageLabel.Size = new System.Drawing.Size(86, 13);
            this.serverMessageLabel.TabIndex = 1;
            this.serverMessageLabel.Text = "Server message:";
            // 
            // readyCheckBox
            // 
            this.readyCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.readyCheckBox.Location = new System.Drawing.Point(8, 32);
            this.readyCheckBox.Name = "readyCheckBox";
            this.readyCheckBox.Size = new System.Drawing.Size(120, 24);
            this.readyCheckBox.TabIndex = 2;
            this.readyCheckBox.Text = "Ready";
            this.readyCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.readyCheckBox.UseVisualStyleBackColor = true;
            this.readyCheckBox.CheckedChanged += new System.EventHandler(this.readyCheckBox_CheckedChanged);
            // 
            // MatchmakingScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(296, 271);
            this.Controls.Add(this.readyCheckBox);
            this.Controls.Add(this.serverMessageLabel);
            this.Controls.Add(this.playersListBox);
            this.Name = "MatchmakingScreen";
            this.Text = "Attackios";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListBox playersListBox;
        private System.Windows.Forms.Label serverMessageLabel;
        private System.Windows.Forms.CheckBox readyCheckBox;
    }
}
