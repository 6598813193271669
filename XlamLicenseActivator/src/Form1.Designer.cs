namespace XlamLicenseActivator
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtRegistrationKey;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnCopyReg;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.Button btnRegisterDll;
        private System.Windows.Forms.LinkLabel linkLabel1;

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
            txtRegistrationKey = new TextBox();
            label1 = new Label();
            btnCopyReg = new Button();
            lblStatus = new Label();
            btnUpload = new Button();
            btnRegisterDll = new Button();
            linkLabel1 = new LinkLabel();
            SuspendLayout();
            // 
            // txtRegistrationKey
            // 
            txtRegistrationKey.Enabled = false;
            txtRegistrationKey.Location = new Point(204, 99);
            txtRegistrationKey.Name = "txtRegistrationKey";
            txtRegistrationKey.Size = new Size(377, 27);
            txtRegistrationKey.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(34, 99);
            label1.Name = "label1";
            label1.Size = new Size(128, 20);
            label1.TabIndex = 1;
            label1.Text = "Код регистрации";
            // 
            // btnCopyReg
            // 
            btnCopyReg.Location = new Point(609, 98);
            btnCopyReg.Name = "btnCopyReg";
            btnCopyReg.Size = new Size(123, 29);
            btnCopyReg.TabIndex = 2;
            btnCopyReg.Text = "Копировать";
            btnCopyReg.UseVisualStyleBackColor = true;
            btnCopyReg.Click += btnCopyReg_Click;
            // 
            // lblStatus
            // 
            lblStatus.AutoSize = true;
            lblStatus.Location = new Point(35, 23);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(127, 20);
            lblStatus.TabIndex = 3;
            lblStatus.Text = "Статус лицензии:";
            // 
            // btnUpload
            // 
            btnUpload.Location = new Point(34, 179);
            btnUpload.Name = "btnUpload";
            btnUpload.Size = new Size(287, 46);
            btnUpload.TabIndex = 4;
            btnUpload.Text = "Загрузить файл лицензии";
            btnUpload.UseVisualStyleBackColor = true;
            btnUpload.Click += btnUpload_Click;
            // 
            // btnRegisterDll
            // 
            btnRegisterDll.Location = new Point(445, 179);
            btnRegisterDll.Name = "btnRegisterDll";
            btnRegisterDll.Size = new Size(287, 46);
            btnRegisterDll.TabIndex = 7;
            btnRegisterDll.Text = "Зарегистрировать библиотеку";
            btnRegisterDll.UseVisualStyleBackColor = true;
            btnRegisterDll.Click += btnRegisterDll_Click;
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new Point(34, 245);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(245, 20);
            linkLabel1.TabIndex = 5;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "Написать для получения лицензии";
            linkLabel1.LinkClicked += linkLabel1_LinkClicked;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 288);
            Controls.Add(linkLabel1);
            Controls.Add(btnRegisterDll);
            Controls.Add(btnUpload);
            Controls.Add(lblStatus);
            Controls.Add(btnCopyReg);
            Controls.Add(label1);
            Controls.Add(txtRegistrationKey);
            Name = "Form1";
            Text = "Активация лицензии";
            Load += Form1_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
