/*
 * Computes one slice of a Gaussian kernel density on an even grid, so that several instances can
 * run on separate threads. Init fixes the grid, the slice, the width and a copy of the samples.
 * do_calc then evaluates k_ave at grid points n1..n2 into distri, showing progress in a
 * DispMessage. The caller reads distri after joining the thread; clearMe, reached through Dispose
 * or the finalizer, passes both buffers to Module1.oqh.
 */
using System;

namespace ns_mcmc
{
    class CalcDistri : IDisposable
    {
        /// <summary>
        /// Holds n + 1 entries, but do_calc writes only indices n1..n2.
        /// </summary>
        unsafe public double* distri;
        public int n, n1, n2;
        public double s_x, e_x, w;

        /// <summary>
        /// Each instance holds its own copy of the n_data samples, taken in Init.
        /// </summary>
        unsafe public double* samples;
        public int n_data;

        public string msg;


        unsafe public void clearMe()
        {
            if (samples != null)
                Module1.oqh(samples);
            if (distri != null)
                Module1.oqh(distri);
        }

        ~CalcDistri()
        {
            Dispose(false);
        }
        private void opd()
        {
            clearMe();
        }

        private void ope()
        {
            clearMe();
        }
        unsafe public void Init(int vn, int vn1, int vn2, double vs_x, double ve_x, double vw,
            double* vsamples, int vn_data, string vmsg)
        {

            int i;
            n = vn;
            distri = (double*)Module1.oqi((uint)((n + 1) * sizeof(double)));
            n1 = vn1;
            n2 = vn2;
            s_x = vs_x;
            e_x = ve_x;
            w = vw;
            n_data = vn_data;

            samples = (double*)Module1.oqi((uint)(n_data * sizeof(double)));
            // Copies from the caller's buffer, which must hold at least vn_data values.
            for (i = 0; i < n_data; i++)
                samples[i] = vsamples[i];

            msg = vmsg;
        }
        #region Nbp֐Q
        public double sqr(double v) { return v * v; }// v^2
        /// <summary>
        /// Unnormalised Gaussian at distance x - c, in units of w.
        /// </summary>
        public double kernel(double x, double c, double w)
        {
            double k = (x - c) / w;
            return Math.Exp(k * k * (-0.5));
        }

        /// <summary>
        /// Averages the normal density of width w over all samples. For example, a single sample at
        /// x with w 0.1 gives 1 / (2.5066 × 0.1) ≈ 3.99.
        /// </summary>
        unsafe public double k_ave(double x)
        {
            int i;
            double dx, sum = 0;
            for (i = 0; i < n_data; i++)
            {
                dx = (x - samples[i]) / w; sum += Math.Exp(-0.5 * dx * dx);
            }
            return sum / (Math.Sqrt(2 * Math.PI) * w * n_data);//ɋȉ
        }

        unsafe public void do_calc()
        {
            int i;
            OmegaMCMC.DispMessage f = new OmegaMCMC.DispMessage();
            f.Show();
            f.ShowMessage(msg + "I'm calculating...");
            for (i = n1; i <= n2; i++)
            {
                if (i % 1000 == 0)
                {
                    int im = n2 - n1;
                    f.ShowMessage(msg + ": " + i.ToString() + "/" + im.ToString());
                }
                // Grid point i sits at s_x + i·(e_x − s_x)/n. For example, s_x 0.6, e_x 0.9, n
                // 2000, i 1000 gives 0.75.
                distri[i] = k_ave((i * (e_x - s_x) / n) + s_x);

            }
            f.Close();
        }
        #endregion

        #region IDisposable M

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                clearMe();

                return;
            }

            clearMe();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
