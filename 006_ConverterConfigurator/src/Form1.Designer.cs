namespace ConverterConfigurator
{
    partial class Form1
    {


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.cbApplications = new System.Windows.Forms.ComboBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.lblWait = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cbSiteCollections = new System.Windows.Forms.ComboBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.cbServer = new System.Windows.Forms.ComboBox();
            this.panelJob = new System.Windows.Forms.Panel();
            this.btnDisable = new System.Windows.Forms.Button();
            this.btnEnable = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.panelFeatures = new System.Windows.Forms.Panel();
            this.btnWord = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.panelJob.SuspendLayout();
            this.panelFeatures.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbApplications
            // 
            this.cbApplications.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbApplications.FormattingEnabled = true;
            this.cbApplications.Location = new System.Drawing.Point(21, 49);
            this.cbApplications.Name = "cbApplications";
            this.cbApplications.Size = new System.Drawing.Size(490, 21);
            this.cbApplications.TabIndex = 0;
            this.cbApplications.SelectedIndexChanged += new System.EventHandler(this.cbApplications_SelectedIndexChanged);
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(118, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select Web Application";
            // 
            // lblWait
            // 
            this.lblWait.AutoSize = true;
            this.lblWait.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblWait.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(107)))), ((int)(((byte)(38)))));
            this.lblWait.Location = new System.Drawing.Point(230, 9);
            this.lblWait.Name = "lblWait";
            this.lblWait.Size = new System.Drawing.Size(120, 20);
            this.lblWait.TabIndex = 2;
            this.lblWait.Text = "Please, wait...";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(107, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Select Site Collection";
            // 
            // cbSiteCollections
            // 
            this.cbSiteCollections.AccessibleDescription = "";
            this.cbSiteCollections.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbSiteCollections.FormattingEnabled = true;
            this.cbSiteCollections.Location = new System.Drawing.Point(22, 59);
            this.cbSiteCollections.Name = "cbSiteCollections";
            this.cbSiteCollections.Size = new System.Drawing.Size(490, 21);
            this.cbSiteCollections.TabIndex = 3;
            this.cbSiteCollections.SelectedIndexChanged += new System.EventHandler(this.cbSiteCollections_SelectedIndexChanged);
            // 
            // btnAdd
            // 
            this.btnAdd.Enabled = false;
            this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.Location = new System.Drawing.Point(289, 97);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(104, 35);
            this.btnAdd.TabIndex = 5;
            this.btnAdd.Text = "Activate";
            this.btnAdd.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Enabled = false;
            this.btnRemove.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRemove.Image = ((System.Drawing.Image)(resources.GetObject("btnRemove.Image")));
            this.btnRemove.Location = new System.Drawing.Point(407, 97);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(105, 35);
            this.btnRemove.TabIndex = 6;
            this.btnRemove.Text = "Deactivate";
            this.btnRemove.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 85);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(71, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Select Server";
            // 
            // cbServer
            // 
            this.cbServer.AccessibleDescription = "";
            this.cbServer.Enabled = false;
            this.cbServer.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cbServer.FormattingEnabled = true;
            this.cbServer.Location = new System.Drawing.Point(21, 101);
            this.cbServer.Name = "cbServer";
            this.cbServer.Size = new System.Drawing.Size(490, 21);
            this.cbServer.TabIndex = 8;
            // 
            // panelJob
            // 
            this.panelJob.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelJob.Controls.Add(this.btnWord);
            this.panelJob.Controls.Add(this.btnDisable);
            this.panelJob.Controls.Add(this.btnEnable);
            this.panelJob.Controls.Add(this.label4);
            this.panelJob.Controls.Add(this.cbServer);
            this.panelJob.Controls.Add(this.label3);
            this.panelJob.Controls.Add(this.cbApplications);
            this.panelJob.Controls.Add(this.label1);
            this.panelJob.Location = new System.Drawing.Point(30, 32);
            this.panelJob.Name = "panelJob";
            this.panelJob.Size = new System.Drawing.Size(543, 209);
            this.panelJob.TabIndex = 10;
            // 
            // btnDisable
            // 
            this.btnDisable.Enabled = false;
            this.btnDisable.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDisable.Image = ((System.Drawing.Image)(resources.GetObject("btnDisable.Image")));
            this.btnDisable.Location = new System.Drawing.Point(406, 143);
            this.btnDisable.Name = "btnDisable";
            this.btnDisable.Size = new System.Drawing.Size(105, 35);
            this.btnDisable.TabIndex = 12;
            this.btnDisable.Text = "Disable";
            this.btnDisable.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnDisable.UseVisualStyleBackColor = true;
            this.btnDisable.Click += new System.EventHandler(this.btnDisable_Click);
            // 
            // btnEnable
            // 
            this.btnEnable.Enabled = false;
            this.btnEnable.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEnable.Image = ((System.Drawing.Image)(resources.GetObject("btnEnable.Image")));
            this.btnEnable.Location = new System.Drawing.Point(288, 143);
            this.btnEnable.Name = "btnEnable";
            this.btnEnable.Size = new System.Drawing.Size(104, 35);
            this.btnEnable.TabIndex = 11;
            this.btnEnable.Text = "Enable";
            this.btnEnable.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnEnable.UseVisualStyleBackColor = true;
            this.btnEnable.Click += new System.EventHandler(this.btnEnable_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(114)))), ((int)(((byte)(198)))));
            this.label4.Location = new System.Drawing.Point(141, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(239, 17);
            this.label4.TabIndex = 10;
            this.label4.Text = "Enable PDF and OCR Converter";
            // 
            // panelFeatures
            // 
            this.panelFeatures.Controls.Add(this.label6);
            this.panelFeatures.Controls.Add(this.cbSiteCollections);
            this.panelFeatures.Controls.Add(this.label2);
            this.panelFeatures.Controls.Add(this.btnAdd);
            this.panelFeatures.Controls.Add(this.btnRemove);
            this.panelFeatures.Enabled = false;
            this.panelFeatures.Location = new System.Drawing.Point(30, 260);
            this.panelFeatures.Name = "panelFeatures";
            this.panelFeatures.Size = new System.Drawing.Size(543, 141);
            this.panelFeatures.TabIndex = 11;
            // 
            // btnWord
            // 
            this.btnWord.Enabled = false;
            this.btnWord.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnWord.Image = ((System.Drawing.Image)(resources.GetObject("btnWord.Image")));
            this.btnWord.Location = new System.Drawing.Point(21, 143);
            this.btnWord.Name = "btnWord";
            this.btnWord.Size = new System.Drawing.Size(200, 35);
            this.btnWord.TabIndex = 13;
            this.btnWord.Text = "Test Word Automation Service";
            this.btnWord.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnWord.UseVisualStyleBackColor = true;
            this.btnWord.Click += new System.EventHandler(this.btnWord_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.label6.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(114)))), ((int)(((byte)(198)))));
            this.label6.Location = new System.Drawing.Point(131, 10);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(268, 17);
            this.label6.TabIndex = 12;
            this.label6.Text = "Enable \\ Disable Converter features";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(595, 413);
            this.Controls.Add(this.panelFeatures);
            this.Controls.Add(this.panelJob);
            this.Controls.Add(this.lblWait);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PDF & OCR Converter Configurator";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.panelJob.ResumeLayout(false);
            this.panelJob.PerformLayout();
            this.panelFeatures.ResumeLayout(false);
            this.panelFeatures.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox cbApplications;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblWait;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbSiteCollections;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbServer;
        private System.Windows.Forms.Panel panelJob;
        private System.Windows.Forms.Button btnDisable;
        private System.Windows.Forms.Button btnEnable;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panelFeatures;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnWord;
    }
}
