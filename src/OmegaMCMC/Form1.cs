/*
 * A WinForms front end runs a Bayesian one-factor model on a data file and writes posterior
 * summaries. buttonGO_Click asks for a data file and a results file, then calls do_go. do_go
 * parses the rows into X, runs four MCMC chains on their own threads through rounds of
 * width-tuning burn-in and one kept run, and pools the draws. It writes mean and quartiles per
 * parameter, computes omega for every draw, stores those draws in Module1.bkf and hands everything
 * to a new DispPost. The results writer fout stays open across forms until this form closes.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace OmegaMCMC
{
	/// <summary>
	/// Form1 ̊Tv̐B
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button buttonGO;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Label label1;
        private CheckBox checkBox1;
        /// <summary>
		/// K{̃fUCi[ϐB
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Created in do_go, shared with DispPost, and closed in Form1_FormClosing.
		/// </summary>
		System.IO.StreamWriter fout; //v
        public Form1()
        {
            
            //
            // Windows tH[^fUCi T|[gɕKvł
            //
            InitializeComponent();
        }


        /// <summary>
        /// Disposes the designer component container, if one exists; called from Dispose.
        /// </summary>
        private void opi()
        {
            //g̃t@WBjbV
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
            this.buttonGO = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonGO
            // 
            this.buttonGO.Location = new System.Drawing.Point(47, 141);
            this.buttonGO.Name = "buttonGO";
            this.buttonGO.Size = new System.Drawing.Size(75, 23);
            this.buttonGO.TabIndex = 0;
            this.buttonGO.Text = "GO";
            this.buttonGO.UseVisualStyleBackColor = true;
            this.buttonGO.Click += new System.EventHandler(this.buttonGO_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(163, 141);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(44, 65);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(194, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "GOボタンをクリックして下さい。";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(95, 210);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(76, 16);
            this.checkBox1.TabIndex = 3;
            this.checkBox1.Text = "Print Data";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 263);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonGO);
            this.Name = "Form1";
            this.Text = "Y. Weltalio, 2012.05";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #region P֐
        /// <summary>
        /// Returns the pos-th non-empty token, counted from 0, or "" when there are fewer tokens.
        /// Runs of delimiters produce empty pieces, which are skipped. For example, "1, 2" splits
        /// into "1", "" and "2", so pos 1 returns "2". A blank line gives "" for pos 0.
        /// </summary>
        string SeekStr(string str, int pos)
        {//s[pos[J ANDG] J]𔲂o.s.
            char[] del; //delimiters
            int j, k;
            string[] subs;
            string res = "";

            del = new char[5];
            del[0] = ' ';
            del[1] = '\t';
            del[2] = ',';
            del[3] = (char)0x3000; // full-width space
            del[4] = '/';
            subs = str.Split(del);
            int n = subs.Length;
            k = -1;
            for (j = 0; ; )
            {
                if (subs[j].Length > 0) k++;
                j++;
                if ((k == pos) || (j >= n)) break;
            }
            if (k == pos) res = subs[j - 1];
            return res;
        }
        double sqr(double v) { return v * v; }
        /// <summary>
        /// Maps an acceptance rate to a factor for the proposal width. Above 0.5 it rises linearly
        /// to 10 at rate 1. Below 0.3 it falls to 1/10 at rate 0. From 0.3 to 0.5 it is 1. For
        /// example, 0.75 gives 5.5 and 0.15 gives 1/5.5.
        /// </summary>
        double scale_sgm(double acpt_r)
        {
            double res = 1;
            double acpt_lw = 0.3, acpt_hi = 0.5;
            if (acpt_r > acpt_hi)
            {
                res = (acpt_r - acpt_hi) * 9.0 / (1.0 - acpt_hi) + 1.0;
            }
            else if (acpt_r < acpt_lw)
            {
                res = 1.0 / ((acpt_lw - acpt_r) * 9.0 / acpt_lw + 1.0);
            }
            return res;
        }

        /// <summary>
        /// Sorts v and returns its mean, Q1, Med and Q3.
        /// </summary>
        double[] quart(double[] v)
        {
            double sum = 0;
            foreach (double x in v) sum += x;
            Array.Sort(v);
            // The mean is summed before sorting. The quartiles are read by floor index, so 20000
            // draws give v[5000], v[10000] and v[15000]. v stays sorted for the caller.
            return new double[] { sum / v.Length, v[v.Length / 4], v[v.Length / 2], v[v.Length * 3 / 4] };
        }
        string row(string name, double[] q)
        {
            return name + "\t" + q[0].ToString() + "\t" + q[1].ToString() + "\t" + q[2].ToString() + "\t" + q[3].ToString();
        }

        #endregion
        private void buttonGO_Click(object sender, System.EventArgs e)
        {
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            saveFileDialog1.FileName = "";
            saveFileDialog1.Filter = "Text File (*.txt)|*.txt";
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            do_go(openFileDialog1.FileName, saveFileDialog1.FileName);
        }

        /// <summary>
        /// Reads the data file (one case a line), runs the chains, writes the posterior summaries
        /// into the results file, which stays open as fout, and shows them in a new DispPost.
        /// </summary>
        unsafe public DispPost do_go(string vdata, string vresults)
        {
            const int nmcmc = 4, NSimu = 5000, NBurn = 100, NRound = 20;
            int M, NCases, j, k, c, s, r;
            System.Collections.Generic.List<string> cases = new System.Collections.Generic.List<string>();
            foreach (string line in System.IO.File.ReadAllLines(vdata))
                if (SeekStr(line, 0).Length > 0) cases.Add(line);
            NCases = cases.Count;
            // The number of items M is the token count of the first case.
            for (M = 0; SeekStr(cases[0], M).Length > 0; M++) ;
            // X is indexed item first and case second.
            double[,] X = new double[M, NCases];
            for (k = 0; k < NCases; k++)
                for (j = 0; j < M; j++)
                    X[j, k] = double.Parse(SeekStr(cases[k], j));

            fout = new System.IO.StreamWriter(vresults);
            // When checked, the parsed data are echoed at the top of the results file.
            if (checkBox1.Checked)
            {
                for (k = 0; k < NCases; k++)
                {
                    for (j = 0; j < M; j++) fout.Write(X[j, k].ToString() + "\t");
                    fout.WriteLine();
                }
                fout.WriteLine();
            }

            // burn-in rounds of NBurn iterations, each retuning the proposal widths, then the kept run
            ns_mcmc.MCMC[] mc = new ns_mcmc.MCMC[nmcmc];
            Thread[] td = new Thread[nmcmc];
            for (c = 0; c < nmcmc; c++)
            {
                mc[c] = new ns_mcmc.MCMC();
                // The chain number also seeds the chain's random generator in MCMC.Init, so the
                // four chains take different paths.
                mc[c].Init(c + 1, NSimu, M, NCases, X, "ID-" + (c + 1).ToString() + ": ");
            }
            for (r = 0; r <= NRound; r++)
            {
                for (c = 0; c < nmcmc; c++)
                {
                    // Burn-in rounds fill only rows 1..NBurn. Init allocated NSimu + 1 rows, so
                    // the last round's 5000 rows fit.
                    mc[c].NSimu = (r < NRound) ? NBurn : NSimu;
                    // A new Thread is made each round because a finished Thread cannot be started
                    // again.
                    td[c] = new Thread(new ThreadStart(mc[c].do_calc));
                    td[c].Start();
                }
                for (c = 0; c < nmcmc; c++)
                    td[c].Join();
                // Tuning runs after each of the NRound burn-in rounds but not after the final kept
                // run. That kept run uses the widths from the last burn-in round.
                for (c = 0; c < nmcmc && r < NRound; c++)
                {
                    for (j = 0; j < M; j++)
                    {
                        // The accept count over NBurn steps is the rate. For example, 75 of 100
                        // scales the width by 5.5 and 15 of 100 by about 0.18.
                        mc[c].sgmMu[j] *= scale_sgm(mc[c].acpt_mu[j] / (double)NBurn);
                        mc[c].sgmLmbd[j] *= scale_sgm(mc[c].acpt_lmbd[j] / (double)NBurn);
                        mc[c].sgm_sgmE[j] *= scale_sgm(mc[c].acpt_sgmE[j] / (double)NBurn);
                    }
                    for (k = 0; k < NCases; k++)
                        mc[c].sgmT[k] *= scale_sgm(mc[c].acpt_T[k] / (double)NBurn);
                }
            }

            DispPost dp = new DispPost();
            // v pools all kept draws: chain c, row s goes to index c * NSimu + s - 1, 20000
            // entries in all.
            double[] v = new double[nmcmc * NSimu], q;
            dp.lmbd_mean = (double*)Module1.oqi((uint)(M * sizeof(double)));
            dp.lmbd_Q1 = (double*)Module1.oqi((uint)(M * sizeof(double)));
            dp.lmbd_Med = (double*)Module1.oqi((uint)(M * sizeof(double)));
            dp.lmbd_Q3 = (double*)Module1.oqi((uint)(M * sizeof(double)));
            dp.sgmE_mean = (double*)Module1.oqi((uint)(M * sizeof(double)));
            dp.sgmE_Q1 = (double*)Module1.oqi((uint)(M * sizeof(double)));
            dp.sgmE_Med = (double*)Module1.oqi((uint)(M * sizeof(double)));
            dp.sgmE_Q3 = (double*)Module1.oqi((uint)(M * sizeof(double)));
            fout.WriteLine("M = " + M.ToString() + "  NCases = " + NCases.ToString() + "  nmcmc = " + nmcmc.ToString() + "  NSimu = " + NSimu.ToString());
            fout.WriteLine("\tmean\tQ1\tMed\tQ3");
            for (j = 0; j < M; j++)
            {
                for (c = 0; c < nmcmc; c++)
                    for (s = 1; s <= NSimu; s++) v[c * NSimu + s - 1] = mc[c].lmbd[s][j];
                q = quart(v);
                dp.lmbd_mean[j] = q[0]; dp.lmbd_Q1[j] = q[1]; dp.lmbd_Med[j] = q[2]; dp.lmbd_Q3[j] = q[3];
                fout.WriteLine(row("lmbd[" + (j + 1).ToString() + "]", q));
            }
            for (j = 0; j < M; j++)
            {
                for (c = 0; c < nmcmc; c++)
                    for (s = 1; s <= NSimu; s++) v[c * NSimu + s - 1] = mc[c].sgmE[s][j];
                q = quart(v);
                dp.sgmE_mean[j] = q[0]; dp.sgmE_Q1[j] = q[1]; dp.sgmE_Med[j] = q[2]; dp.sgmE_Q3[j] = q[3];
                fout.WriteLine(row("sgmE[" + (j + 1).ToString() + "]", q));
            }
            // Holds the omega draws in chain order. quart sorts only v, so this copy stays
            // unsorted. DispPost.buttonOmega_Click reads it through CalcDistri.Init.
            Module1.bkf = (double*)Module1.oqi((uint)(nmcmc * NSimu * sizeof(double)));
            for (c = 0; c < nmcmc; c++)
                for (s = 1; s <= NSimu; s++)
                {
                    double sl = 0, se = 0;
                    for (j = 0; j < M; j++)
                    {
                        sl += mc[c].lmbd[s][j];
                        se += sqr(mc[c].sgmE[s][j]);
                    }
                    // Square of the summed loadings over itself plus the summed squared error SDs.
                    // For example, loadings 1 and 1 give 4, error SDs 1 and 1 give 2, so omega is
                    // 4 / 6 ≈ 0.667.
                    v[c * NSimu + s - 1] = Module1.bkf[c * NSimu + s - 1] = sqr(sl) / (sqr(sl) + se);
                }
            q = quart(v);
            dp.omega_mean = q[0]; dp.omega_Q1 = q[1]; dp.omega_Med = q[2]; dp.omega_Q3 = q[3];
            fout.WriteLine(row("omega", q));
            // quart sorted v in place, so these are the smallest and largest omega draws, which
            // bound DispPost's density grid.
            dp.s_omega = v[0];
            dp.e_omega = v[v.Length - 1];
            dp.M = M;
            dp.nmcmc = nmcmc;
            dp.NSimu = NSimu;
            dp.fout = fout;
            dp.pf = this;
            // The chains are disposed only after every draw has been copied into v, dp and
            // Module1.bkf.
            for (c = 0; c < nmcmc; c++)
                mc[c].Dispose();
            dp.Show();
            return dp;
        }

        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            Close();//tH[̕
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // == Exit?????????????????
            if (fout != null)
            {
                // This also runs when DispPost's Close button closes this form, so the MAP lines
                // it wrote are flushed here.
                fout.Close();
                System.Windows.Forms.MessageBox.Show(saveFileDialog1.FileName + " was saved.");
            }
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
                    opi();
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
