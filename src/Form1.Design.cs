/*
 * Builds the fixed-size window: a listen address split into a read-only first part and an editable
 * rest, a listen port, a receive button, and a test button with its own address and port fields.
 */
namespace SaveLabelFromCL_Works {
	partial class Form1 {
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			this.labelIP = new System.Windows.Forms.Label();
			this.buttonGenerateIP = new System.Windows.Forms.Button();
			this.textBoxIP1 = new System.Windows.Forms.TextBox();
			this.textBoxIP2 = new System.Windows.Forms.TextBox();
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.labelPort = new System.Windows.Forms.Label();
			this.buttonWaitLabel = new System.Windows.Forms.Button();
			this.buttonTest = new System.Windows.Forms.Button();
			this.textBoxIPScale = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxPortScale = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// labelIP
			// 
			this.labelIP.AutoSize = true;
			this.labelIP.Location = new System.Drawing.Point(12, 9);
			this.labelIP.Name = "labelIP";
			this.labelIP.Size = new System.Drawing.Size(172, 13);
			this.labelIP.TabIndex = 0;
			this.labelIP.Text = "IP-адрес для загрузки этикетки:";
			// 
			// buttonGenerateIP
			// 
			this.buttonGenerateIP.Location = new System.Drawing.Point(316, 4);
			this.buttonGenerateIP.Name = "buttonGenerateIP";
			this.buttonGenerateIP.Size = new System.Drawing.Size(92, 23);
			this.buttonGenerateIP.TabIndex = 1;
			this.buttonGenerateIP.Text = "Сформировать";
			this.buttonGenerateIP.UseVisualStyleBackColor = true;
			this.buttonGenerateIP.Click += new System.EventHandler(this.ButtonGenerateIPClick);
			// 
			// textBoxIP1
			// 
			this.textBoxIP1.Location = new System.Drawing.Point(190, 6);
			this.textBoxIP1.Name = "textBoxIP1";
			this.textBoxIP1.ReadOnly = true;
			this.textBoxIP1.Size = new System.Drawing.Size(34, 20);
			this.textBoxIP1.TabIndex = 2;
			this.textBoxIP1.Text = "127.";
			// 
			// textBoxIP2
			// 
			this.textBoxIP2.Location = new System.Drawing.Point(221, 6);
			this.textBoxIP2.Name = "textBoxIP2";
			this.textBoxIP2.Size = new System.Drawing.Size(80, 20);
			this.textBoxIP2.TabIndex = 3;
			this.textBoxIP2.Text = "0.1.1";
			// 
			// textBoxPort
			// 
			this.textBoxPort.Location = new System.Drawing.Point(190, 34);
			this.textBoxPort.Name = "textBoxPort";
			this.textBoxPort.Size = new System.Drawing.Size(54, 20);
			this.textBoxPort.TabIndex = 5;
			this.textBoxPort.Text = "20304";
			// 
			// labelPort
			// 
			this.labelPort.AutoSize = true;
			this.labelPort.Location = new System.Drawing.Point(12, 37);
			this.labelPort.Name = "labelPort";
			this.labelPort.Size = new System.Drawing.Size(35, 13);
			this.labelPort.TabIndex = 4;
			this.labelPort.Text = "Порт:";
			// 
			// buttonWaitLabel
			// 
			this.buttonWaitLabel.Location = new System.Drawing.Point(15, 68);
			this.buttonWaitLabel.Name = "buttonWaitLabel";
			this.buttonWaitLabel.Size = new System.Drawing.Size(422, 62);
			this.buttonWaitLabel.TabIndex = 6;
			this.buttonWaitLabel.Text = "Получить и сохранить";
			this.buttonWaitLabel.UseVisualStyleBackColor = true;
			this.buttonWaitLabel.Click += new System.EventHandler(this.ButtonWaitLabelClick);
			// 
			// buttonTest
			// 
			this.buttonTest.Location = new System.Drawing.Point(15, 146);
			this.buttonTest.Name = "buttonTest";
			this.buttonTest.Size = new System.Drawing.Size(277, 46);
			this.buttonTest.TabIndex = 7;
			this.buttonTest.Text = "Тест загрузки";
			this.buttonTest.UseVisualStyleBackColor = true;
			this.buttonTest.Click += new System.EventHandler(this.ButtonTestClick);
			// 
			// textBoxIPScale
			// 
			this.textBoxIPScale.Location = new System.Drawing.Point(357, 172);
			this.textBoxIPScale.Name = "textBoxIPScale";
			this.textBoxIPScale.Size = new System.Drawing.Size(80, 20);
			this.textBoxIPScale.TabIndex = 8;
			this.textBoxIPScale.Text = "172.21.1.58";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(298, 175);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(53, 13);
			this.label1.TabIndex = 9;
			this.label1.Text = "IP весов:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(298, 149);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(35, 13);
			this.label2.TabIndex = 11;
			this.label2.Text = "Порт:";
			// 
			// textBoxPortScale
			// 
			this.textBoxPortScale.Location = new System.Drawing.Point(357, 146);
			this.textBoxPortScale.Name = "textBoxPortScale";
			this.textBoxPortScale.Size = new System.Drawing.Size(80, 20);
			this.textBoxPortScale.TabIndex = 10;
			this.textBoxPortScale.Text = "20304";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(449, 204);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxPortScale);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxIPScale);
			this.Controls.Add(this.buttonTest);
			this.Controls.Add(this.buttonWaitLabel);
			this.Controls.Add(this.textBoxPort);
			this.Controls.Add(this.labelPort);
			this.Controls.Add(this.textBoxIP2);
			this.Controls.Add(this.textBoxIP1);
			this.Controls.Add(this.buttonGenerateIP);
			this.Controls.Add(this.labelIP);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form1";
			this.Text = "Save Label From CL-Works";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		/// <summary>
		/// Controls created in InitializeComponent and read or changed by the handlers in Form1.cs.
		/// </summary>
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxPortScale;
		private System.Windows.Forms.TextBox textBoxIPScale;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonTest;
		private System.Windows.Forms.Button buttonWaitLabel;
		private System.Windows.Forms.TextBox textBoxPort;
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.TextBox textBoxIP2;
		private System.Windows.Forms.TextBox textBoxIP1;
		private System.Windows.Forms.Button buttonGenerateIP;
		private System.Windows.Forms.Label labelIP;
	}
}
