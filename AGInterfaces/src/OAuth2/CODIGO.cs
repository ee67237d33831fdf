/*
 * Dialog that collects a code typed by the user. The constructor loads translations for its
 * captions. Typing trims the text and enables OK only at exactly 35 characters. OK stores the text
 * in cod and closes, so cod stays empty if the dialog is closed any other way.
 */
using AGK_Translation_Loader;
using System;
using System.Text;
using System.Windows.Forms;

namespace AGInterfaces.OAuth2
{
    public partial class CODIGO : Form
    {
        internal string cod = string.Empty;

        public CODIGO( )
        {
            this.InitializeComponent( );
            // Encoding is set before Load, which reads the translations used just below.
            I18n.encoding = Encoding.UTF8;
            I18n.Load( );

            this.Text = I18n.TXT( "@OPC_CODIGO_TITULO" );
            this.label1.Text = I18n.TXT( "@OPC_CODIGO_labe1" );
        }

        private void btnOK_Click( object sender , EventArgs e )
        {
            this.cod = this.txtCodigo.Text;
            this.Close( );
        }

        private void txtCodigo_TextChanged( object sender , EventArgs e )
        {
            this.txtCodigo.Text = this.txtCodigo.Text.Trim( );
            if (this.txtCodigo.Text.Length != 35)
            {
                this.btnOK.Enabled = false;
                return;
            }
            this.btnOK.Enabled = true;
            return;
        }
    }
}
