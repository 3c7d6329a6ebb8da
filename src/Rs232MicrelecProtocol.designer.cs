using System.Windows.Forms;
using System.IO.Ports;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using MlRuntime;

namespace RALDADOR
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class Rs232MicrelecProtocol : System.Windows.Forms.UserControl
    {


        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Rs232MicrelecProtocol));
            this.m_Port = new System.IO.Ports.SerialPort(this.components);
            this.SuspendLayout();
            // Rs232MicrelecProtocol
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "Rs232MicrelecProtocol";
            this.ResumeLayout(false);

        }

        internal virtual System.IO.Ports.SerialPort m_Port
        {
            get
            {
                return this._m_Port;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                this._m_Port = value;
            }
        }

        private System.ComponentModel.IContainer components;
        private SerialPort _m_Port;
    }
}
