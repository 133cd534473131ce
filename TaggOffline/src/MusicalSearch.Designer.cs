namespace TaggOffline
{
    partial class MusicalSearch
    {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MusicalSearch));
            this.chkMyDoc = new System.Windows.Forms.CheckBox();
            this.chkMyMusic = new System.Windows.Forms.CheckBox();
            this.chkMyOffice = new System.Windows.Forms.CheckBox();
            this.chkMyItunes = new System.Windows.Forms.CheckBox();
            this.lbltitle = new System.Windows.Forms.Label();
            this.trwFileExplorer = new System.Windows.Forms.TreeView();
            this.btnCancel = new System.Windows.Forms.PictureBox();
            this.btnScan = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.btnCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnScan)).BeginInit();
            this.SuspendLayout();
            // 
            // chkMyDoc
            // 
            this.chkMyDoc.AutoSize = true;
            this.chkMyDoc.BackColor = System.Drawing.Color.Transparent;
            this.chkMyDoc.Checked = true;
            this.chkMyDoc.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkMyDoc.Location = new System.Drawing.Point(109, 88);
            this.chkMyDoc.Name = "chkMyDoc";
            this.chkMyDoc.Size = new System.Drawing.Size(95, 17);
            this.chkMyDoc.TabIndex = 3;
            this.chkMyDoc.Text = "My documents";
            this.chkMyDoc.UseVisualStyleBackColor = false;
            // 
            // chkMyMusic
            // 
            this.chkMyMusic.AutoSize = true;
            this.chkMyMusic.BackColor = System.Drawing.Color.Transparent;
            this.chkMyMusic.Checked = true;
            this.chkMyMusic.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkMyMusic.Location = new System.Drawing.Point(109, 111);
            this.chkMyMusic.Name = "chkMyMusic";
            this.chkMyMusic.Size = new System.Drawing.Size(70, 17);
            this.chkMyMusic.TabIndex = 4;
            this.chkMyMusic.Text = "My music";
            this.chkMyMusic.UseVisualStyleBackColor = false;
            // 
            // chkMyOffice
            // 
            this.chkMyOffice.AutoSize = true;
            this.chkMyOffice.BackColor = System.Drawing.Color.Transparent;
            this.chkMyOffice.Checked = true;
            this.chkMyOffice.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkMyOffice.Location = new System.Drawing.Point(109, 134);
            this.chkMyOffice.Name = "chkMyOffice";
            this.chkMyOffice.Size = new System.Drawing.Size(69, 17);
            this.chkMyOffice.TabIndex = 5;
            this.chkMyOffice.Text = "My office";
            this.chkMyOffice.UseVisualStyleBackColor = false;
            // 
            // chkMyItunes
            // 
            this.chkMyItunes.AutoSize = true;
            this.chkMyItunes.BackColor = System.Drawing.Color.Transparent;
            this.chkMyItunes.Enabled = false;
            this.chkMyItunes.Location = new System.Drawing.Point(109, 157);
            this.chkMyItunes.Name = "chkMyItunes";
            this.chkMyItunes.Size = new System.Drawing.Size(104, 17);
            this.chkMyItunes.TabIndex = 6;
            this.chkMyItunes.Text = "My itunes library ";
            this.chkMyItunes.UseVisualStyleBackColor = false;
            // 
            // lbltitle
            // 
            this.lbltitle.AllowDrop = true;
            this.lbltitle.AutoSize = true;
            this.lbltitle.BackColor = System.Drawing.Color.Transparent;
            this.lbltitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.lbltitle.Location = new System.Drawing.Point(109, 45);
            this.lbltitle.Name = "lbltitle";
            this.lbltitle.Size = new System.Drawing.Size(274, 18);
            this.lbltitle.TabIndex = 7;
            this.lbltitle.Text = "Select folders that contains \n your music files:";
            this.lbltitle.UseCompatibleTextRendering = true;
            // 
            // trwFileExplorer
            // 
            this.trwFileExplorer.BackColor = System.Drawing.Color.White;
            this.trwFileExplorer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.trwFileExplorer.CheckBoxes = true;
            this.trwFileExplorer.Location = new System.Drawing.Point(109, 196);
            this.trwFileExplorer.Name = "trwFileExplorer";
            this.trwFileExplorer.Size = new System.Drawing.Size(217, 130);
            this.trwFileExplorer.TabIndex = 13;
            this.trwFileExplorer.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.trwFileExplorer_AfterCheck);
            this.trwFileExplorer.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.trwFileExplorer_BeforeExpand);
            this.trwFileExplorer.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trwFileExplorer_NodeMouseClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.Image = global::TaggOffline.Properties.Resources.cancel_Normal_En;
            this.btnCancel.Location = new System.Drawing.Point(170, 343);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(105, 23);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.TabStop = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnScan
            // 
            this.btnScan.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnScan.Image = global::TaggOffline.Properties.Resources.search_Normal_En;
            this.btnScan.Location = new System.Drawing.Point(61, 343);
            this.btnScan.Name = "btnScan";
            this.btnScan.Size = new System.Drawing.Size(105, 23);
            this.btnScan.TabIndex = 8;
            this.btnScan.TabStop = false;
            this.btnScan.Click += new System.EventHandler(this.btnScan_Click);
            // 
            // MusicalSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::TaggOffline.Properties.Resources.search_Bg;
            this.ClientSize = new System.Drawing.Size(375, 439);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnScan);
            this.Controls.Add(this.lbltitle);
            this.Controls.Add(this.trwFileExplorer);
            this.Controls.Add(this.chkMyDoc);
            this.Controls.Add(this.chkMyItunes);
            this.Controls.Add(this.chkMyOffice);
            this.Controls.Add(this.chkMyMusic);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MusicalSearch";
            this.Load += new System.EventHandler(this.MusicalSearch_Load);
            this.Resize += new System.EventHandler(this.MusicalSearch_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.btnCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnScan)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox chkMyDoc;
        private System.Windows.Forms.CheckBox chkMyMusic;
        private System.Windows.Forms.CheckBox chkMyOffice;
        private System.Windows.Forms.CheckBox chkMyItunes;
        private System.Windows.Forms.Label lbltitle;
        private System.Windows.Forms.TreeView trwFileExplorer;
        private System.Windows.Forms.PictureBox btnScan;
        private System.Windows.Forms.PictureBox btnCancel;
    }
}
