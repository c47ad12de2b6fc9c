using System;
using System.Windows.Forms;
using System.Threading;

namespace OmegaMCMC
{
	/// <summary>
	/// A small window that shows the progress of a calculation thread.
	/// </summary>
	public partial class DispMessage : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label label1;
        // Mono's text layout is not thread-safe, and several threads make, update and close this
        // form at once: each step holds a lock on this type, taken here before the base
        // constructor measures text, and freed at the end of the constructor.
        private bool locked = Monitor.TryEnter(typeof(DispMessage), Timeout.Infinite);

        public DispMessage()
        {
            InitializeComponent();
            Monitor.Exit(typeof(DispMessage));
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 12);
            this.label1.TabIndex = 0;
            // 
            // DispMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(260, 30);
            this.Controls.Add(this.label1);
            this.Name = "DispMessage";
            this.Text = "DispMessage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Sets the label and repaints at once, since the calling thread runs no message loop.
        /// One thread at a time: Mono's text layout is not thread-safe.
        /// </summary>
        public void ShowMessage(string vmsg)
        {
            lock (typeof(DispMessage))
            {
                label1.Text = vmsg;
                Refresh();
            }
        }
	}
}
