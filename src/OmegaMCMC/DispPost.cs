/*
 * Shows the posterior density of omega and where it peaks. Form1.do_go creates this form and fills
 * its fields before it is shown: the draw counts, the omega quartiles and range, and the shared
 * writer fout. buttonOmega_Click splits a grid of NPoints + 1 points over four CalcDistri threads,
 * each averaging a Gaussian kernel over the draws in Module1.bkf. It then joins the slices into
 * Module1.bke, finds the highest grid point, logs it to fout and calls DrawGraph, which maps grid
 * and density onto a bitmap through xpos and ypos. Save writes that bitmap, and Close closes the
 * parent form.
 */
using System;
using System.Windows.Forms;
using System.Threading;


namespace OmegaMCMC
{
	/// <summary>
	/// DispPost ̊Tv̐B
	/// </summary>
	public partial class DispPost : System.Windows.Forms.Form
	{
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button buttonOmega;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxOmega;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		/// <summary>
		/// K{̃fUCi[ϐB
		/// </summary>
		private System.ComponentModel.Container components = null;


		/// <summary>
		/// The form that the Close button closes; do_go sets it to the Form1 that created this one.
		/// </summary>
		public System.Windows.Forms.Form pf;//wtH[
		/// <summary>
		/// Writer opened by Form1.do_go and closed when Form1 closes; each Omega click appends one
		/// result line to it.
		/// </summary>
		public System.IO.StreamWriter fout;

		/// <summary>
		/// Per-item summaries of M entries each, written by Form1.do_go from the pooled draws.
		/// </summary>
		unsafe public double * lmbd_mean; // post lmbd[j] mean
		unsafe public double * lmbd_Q1, lmbd_Med, lmbd_Q3;
		unsafe public double * sgmE_mean; // post
		unsafe public double * sgmE_Q1, sgmE_Med, sgmE_Q3;
		public double omega_mean;
		public double omega_Q1, omega_Med, omega_Q3, omegaMAP;
		/// <summary>
		/// s_omega and e_omega are the smallest and largest omega draws and bound the density grid;
		/// kw scales the kernel width and comes from the text box.
		/// </summary>
		public double s_omega, e_omega, kw;
		/// <summary>
		/// maxPos is the grid index of the density peak and stays valid after a click, because
		/// DrawGraph uses it to scale the curve and place the red line.
		/// </summary>
		public int M, nmcmc, NSimu, NPoints, maxPos;
		/// <summary>
		/// Set by DrawGraph and read by xpos and ypos: bitmap size, pixel origin of the axes, and
		/// axis lengths in pixels.
		/// </summary>
		public int pw, ph, x0, y0, xw, yh; 

        public DispPost()
        {
            //
            // Windows tH[^fUCi T|[gɕKvł
            //
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the designer component container, if one exists; called from Dispose.
        /// </summary>
        private void opf()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        /// <summary>
        /// fUCi TvɕKvȃڰĂ̏B
        /// ̃̓etBbÑW[ύXɎgĂ͂܂܂Ȃ
        /// R[hGfB^ŏꂾΕύXĂ
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonOmega = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxOmega = new System.Windows.Forms.TextBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(155, 101);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 50);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // buttonOmega
            // 
            this.buttonOmega.Location = new System.Drawing.Point(7, 31);
            this.buttonOmega.Name = "buttonOmega";
            this.buttonOmega.Size = new System.Drawing.Size(75, 23);
            this.buttonOmega.TabIndex = 3;
            this.buttonOmega.Text = "Omega";
            this.buttonOmega.UseVisualStyleBackColor = true;
            this.buttonOmega.Click += new System.EventHandler(this.buttonOmega_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(7, 79);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(7, 147);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(2, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(28, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "W = ";
            // 
            // textBoxOmega
            // 
            this.textBoxOmega.Location = new System.Drawing.Point(26, 6);
            this.textBoxOmega.Name = "textBoxOmega";
            this.textBoxOmega.Size = new System.Drawing.Size(56, 19);
            this.textBoxOmega.TabIndex = 11;
            this.textBoxOmega.Text = "1.0";
            // 
            // DispPost
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(289, 289);
            this.Controls.Add(this.textBoxOmega);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonOmega);
            this.Controls.Add(this.pictureBox1);
            this.Name = "DispPost";
            this.Text = "DispPost";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region P֐
        public int xpos(double x)
        {
            // Maps a fraction 0..1 of the grid to a pixel column; with xw 360 and x0 40, x = 0.5
            // gives 220.
            return (int)(xw * x + x0);
        }
        public int ypos(double y)
        {
            // Maps a height 0..1 to a pixel row, flipped because bitmap rows grow downward; with
            // y0 280 and yh 240, y = 1 gives 40 and y = 0 gives 280.
            return (int)(y0 - yh * y);
        }
        #endregion
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            // Closes the parent, and Form1's FormClosing handler then closes the shared writer.
            pf.Close();
        }
        //[VۑNbV
        private void buttonSave_Click(object sender, System.EventArgs e)
        {
            saveFileDialog1.FileName = "";
            saveFileDialog1.Filter = "Bitmap File (*.bmp)|*.bmp";
            if (saveFileDialog1.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                // Saves whatever DrawGraph last put in pictureBox1.
                pictureBox1.Image.Save(saveFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                System.Windows.Forms.MessageBox.Show(saveFileDialog1.FileName + " was saved.");
            }
        }

        unsafe private void buttonOmega_Click(object sender, System.EventArgs e)
        {//­
            // double.Parse throws a FormatException on text that is not a number.
            kw = double.Parse(textBoxOmega.Text);
            
            ns_mcmc.CalcDistri fd0 = new ns_mcmc.CalcDistri();
            ns_mcmc.CalcDistri fd1 = new ns_mcmc.CalcDistri();
            ns_mcmc.CalcDistri fd2 = new ns_mcmc.CalcDistri();
            ns_mcmc.CalcDistri fd3 = new ns_mcmc.CalcDistri();
           
            // The grid runs from s_omega to e_omega in NPoints steps, so it has NPoints + 1
            // points.
            NPoints = 2000;//2000

            Thread td0, td1, td2, td3;

            // Bandwidth is the omega interquartile range times kw over 20, so IQR 0.1 with kw 1
            // gives 0.005. With NPoints 2000, the four ranges are [0,500], [500,1000],
            // [1000,1500] and [1500,2000].
            fd0.Init(NPoints, 0, NPoints / 4, s_omega, e_omega, (omega_Q3 - omega_Q1) * kw / 20.0, Module1.bkf,
                        NSimu * nmcmc, "ID-1: ");
            fd1.Init(NPoints, NPoints / 4, NPoints / 2, s_omega, e_omega, (omega_Q3 - omega_Q1) * kw / 20.0,
                Module1.bkf, NSimu * nmcmc, "ID-2: ");
            fd2.Init(NPoints, NPoints / 2, NPoints * 3 / 4, s_omega, e_omega, (omega_Q3 - omega_Q1) * kw / 20.0,
                Module1.bkf, NSimu * nmcmc, "ID-3: ");
            fd3.Init(NPoints, NPoints * 3 / 4, NPoints, s_omega, e_omega, (omega_Q3 - omega_Q1) * kw / 20.0,
                Module1.bkf, NSimu * nmcmc, "ID-4: ");

            // Each CalcDistri fills only its own slice of its own distri buffer. The joins must
            // all finish before the slices are read below.
            td0 = new Thread(new ThreadStart(fd0.do_calc));
            td1 = new Thread(new ThreadStart(fd1.do_calc));
            td2 = new Thread(new ThreadStart(fd2.do_calc));
            td3 = new Thread(new ThreadStart(fd3.do_calc));
            td0.Start();
            td1.Start();
            td2.Start();
            td3.Start();
            td0.Join();
            td1.Join();
            td2.Join();
            td3.Join();

            int i;//B.d.[
            // Neighbouring slices share their end points, such as index 500 in fd0 and fd1. The
            // later loop overwrites that value with one computed from the same x.
            Module1.bke = (double*)Module1.oqi((uint)((NPoints + 1) * sizeof(double)));
            for (i = 0; i <= NPoints / 4; i++)
                Module1.bke[i] = fd0.distri[i];
            for (i = NPoints / 4; i <= NPoints / 2; i++)
                Module1.bke[i] = fd1.distri[i];
            for (i = NPoints / 2; i <= NPoints * 3 / 4; i++)
                Module1.bke[i] = fd2.distri[i];
            for (i = NPoints * 3 / 4; i <= NPoints; i++)
                Module1.bke[i] = fd3.distri[i];

            // Strict < keeps the first grid point when several share the highest density.
            maxPos = 0;
            double maxVal;//p
            maxVal = Module1.bke[0];
            for (i = 1; i <= NPoints; i++)
            {
                if (maxVal < Module1.bke[i])
                {
                    maxPos = i;
                    maxVal = Module1.bke[i];
                }
            }
            // Turns the peak index back into an omega value, e.g. s_omega 0.6, e_omega 0.9, maxPos
            // 1000 of 2000 gives 0.75.
            omegaMAP = (e_omega - s_omega) * maxPos / NPoints + s_omega;
            fout.WriteLine();
            fout.WriteLine("Omega(MAP) = " + omegaMAP.ToString() + "     kw = " + kw.ToString());

            DrawGraph();
        }

        /// <summary>
        /// Draws the density in Module1.bke on a new pw x ph bitmap: the axes, the curve scaled to
        /// its peak, a vertical line at the MAP, s_omega and e_omega under the ends of the x axis,
        /// and omegaMAP as text. pictureBox1 shows it, and the form grows to fit it.
        /// </summary>
        unsafe public void DrawGraph()
        {
            int i;
            // These values fix the plot area to x 40..400 and y 40..280 inside a 440 x 320 bitmap.
            pw = 440; ph = 320; x0 = 40; y0 = 280; xw = 360; yh = 240;
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(pw, ph);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
            System.Drawing.Pen pen = System.Drawing.Pens.Black;
            System.Drawing.Brush br = System.Drawing.Brushes.Black;
            g.Clear(System.Drawing.Color.White);
            g.DrawLine(pen, x0, y0, x0 + xw, y0);
            g.DrawLine(pen, x0, y0, x0, y0 - yh);
            // Heights are divided by the peak density, so the peak touches the top of the y axis
            // and the curve's shape does not depend on kw's scale.
            System.Drawing.Point[] pt = new System.Drawing.Point[NPoints + 1];
            for (i = 0; i <= NPoints; i++)
                pt[i] = new System.Drawing.Point(xpos(i / (double)NPoints), ypos(Module1.bke[i] / Module1.bke[maxPos]));
            g.DrawLines(System.Drawing.Pens.Blue, pt);
            // Drawn at the same x fraction that omegaMAP was computed from.
            g.DrawLine(System.Drawing.Pens.Red, xpos(maxPos / (double)NPoints), y0, xpos(maxPos / (double)NPoints), y0 - yh);
            g.DrawString(s_omega.ToString("F4"), this.Font, br, x0 - 20, y0 + 5);
            g.DrawString(e_omega.ToString("F4"), this.Font, br, x0 + xw - 20, y0 + 5);
            g.DrawString("Omega(MAP) = " + omegaMAP.ToString("F4"), this.Font, br, x0 + 10, y0 - yh - 25);
            // Releases the Graphics before the bitmap is handed to the picture box.
            g.Dispose();
            pictureBox1.Image = bmp;
            pictureBox1.Size = bmp.Size;
            // Grows the form to show the whole bitmap with a 10-pixel margin.
            this.ClientSize = new System.Drawing.Size(pictureBox1.Right + 10, pictureBox1.Bottom + 10);
        }

        #region IDisposable M

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // When disposing, components are disposed first, and base.Dispose still runs in
            // finally if that throws.
            if (disposing)
            {
                try
                {
                    opf();
                }
                finally
                {
                    base.Dispose(disposing);
                }

                return;
            }

            base.Dispose(disposing);
        }

        #endregion

    }
}
