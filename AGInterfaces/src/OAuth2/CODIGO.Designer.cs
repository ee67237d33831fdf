namespace AGInterfaces.OAuth2
{
    partial class CODIGO
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose( );
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent( )
        {
            this.label1 = new System.Windows.Forms.Label( );
            this.btnOK = new System.Windows.Forms.Button( );
            this.txtCodigo = new System.Windows.Forms.TextBox( );
            this.SuspendLayout( );
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point( 20 , 17 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 254 , 16 );
            this.label1.TabIndex = 5;
            this.label1.Text = "Código que apareceu em seu navegador";
            // 
            // btnOK
            // 
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point( 64 , 131 );
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size( 180 , 23 );
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
            // 
            // txtCodigo
            // 
            this.txtCodigo.Location = new System.Drawing.Point( 64 , 48 );
            this.txtCodigo.MaxLength = 43;
            this.txtCodigo.Multiline = true;
            this.txtCodigo.Name = "txtCodigo";
            this.txtCodigo.Size = new System.Drawing.Size( 180 , 63 );
            this.txtCodigo.TabIndex = 3;
            this.txtCodigo.TextChanged += new System.EventHandler( this.txtCodigo_TextChanged );
            // 
            // CODIGO
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 8F , 16F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 295 , 171 );
            this.Controls.Add( this.label1 );
            this.Controls.Add( this.btnOK );
            this.Controls.Add( this.txtCodigo );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CODIGO";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CODE";
            this.ResumeLayout( false );
            this.PerformLayout( );

        }

        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox txtCodigo;
    }
}
