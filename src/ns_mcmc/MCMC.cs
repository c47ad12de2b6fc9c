using System;

namespace ns_mcmc
{
    partial class MCMC : IDisposable
    {
        public int ID;

        unsafe public MyRNKISS.myrn* rn;
        public string msg;
        public int NSimu, M, NCases;
        unsafe public double** mu; //AllM ^B§U
        unsafe public double** lmbd;
        unsafe public double** T;
        unsafe public double** sgmE;
        unsafe public double** X;//UAiArf[^j
        unsafe public int* acpt_mu, acpt_lmbd, acpt_T, acpt_sgmE;
        unsafe public double* sgmMu, sgmLmbd, sgmT, sgm_sgmE;

        public MCMC()
        {
            msg = "";
        }

        ~MCMC()
        {
            Dispose(false);
        }
        private void opb()
        {
            clean();
        }

        private void opc()
        {
            clean();
        }
        public double sqr(double v) { return v * v; }// v^2
        /// <summary>
        /// Log-likelihood of item j with the normal constant dropped. It is -n·log(sgmEj) minus
        /// half the sum of squared standardized residuals of X[j][k] against muj + lmbdj·T[k]. T
        /// and X[j] must each hold NCases values, and sgmEj must be positive. NCases of zero gives
        /// 0.
        /// </summary>
        unsafe public double LogLj(int j, double* T, double muj, double lmbdj, double sgmEj)
        {
		 //j Ԗڂ̑ΐ어

            double tmpdbl;
            int k, n;

            n = NCases;
            double* X_j_x = X[j];

            double res = Math.Log(sgmEj) * (-n);
            for (k = n; k > 0; k--)
            {
                tmpdbl = (*X_j_x - muj - lmbdj * *T) / sgmEj;
                res -= tmpdbl * tmpdbl * 0.5;
                // Stepping the parameter copy leaves the caller's T pointer unchanged.
                T++;
                X_j_x++;
            }

            return res;
        }

        #region IDisposable M

        /// <summary>
        /// IDisposable̎Â
        /// </summary>
        /// <param name="disposing">true:double@/false:?</param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                clean();
            }
            else
            {
                opc();
            }
        }

        /// <summary>
        /// IDisposable̎Âǂ̃poobV
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from running clean again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
