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

        /// <summary>
        /// Copies the data X[j, k] (item j, case k) and sets the starting state into row 0: mu_j the
        /// item mean, lmbd_j half the item SD, sgmE_j the item SD, T_k 0. Rows 1..vNSimu take the
        /// samples. rn is seeded from vID, so each chain differs.
        /// </summary>
        unsafe public void Init(int vID, int vNSimu, int vM, int vNCases, double[,] vX, string vmsg)
        {
            int j, k;
            double m, v;
            ID = vID;
            NSimu = vNSimu;
            M = vM;
            NCases = vNCases;
            msg = vmsg;

            X = rows(M, NCases);
            mu = rows(NSimu + 1, M);
            lmbd = rows(NSimu + 1, M);
            sgmE = rows(NSimu + 1, M);
            T = rows(NSimu + 1, NCases);
            acpt_mu = (int*)Module1.oqi((uint)(M * sizeof(int)));
            acpt_lmbd = (int*)Module1.oqi((uint)(M * sizeof(int)));
            acpt_sgmE = (int*)Module1.oqi((uint)(M * sizeof(int)));
            acpt_T = (int*)Module1.oqi((uint)(NCases * sizeof(int)));
            sgmMu = (double*)Module1.oqi((uint)(M * sizeof(double)));
            sgmLmbd = (double*)Module1.oqi((uint)(M * sizeof(double)));
            sgm_sgmE = (double*)Module1.oqi((uint)(M * sizeof(double)));
            sgmT = (double*)Module1.oqi((uint)(NCases * sizeof(double)));
            rn = (MyRNKISS.myrn*)Module1.oqi((uint)sizeof(MyRNKISS.myrn));
            rn->Init((uint)ID);

            for (j = 0; j < M; j++)
            {
                m = 0;
                for (k = 0; k < NCases; k++)
                {
                    X[j][k] = vX[j, k];
                    m += vX[j, k];
                }
                m /= NCases;
                v = 0;
                for (k = 0; k < NCases; k++)
                    v += sqr(X[j][k] - m);
                v = Math.Sqrt(v / NCases);
                mu[0][j] = m;
                lmbd[0][j] = 0.5 * v;
                sgmE[0][j] = v;
                sgmMu[j] = sgmLmbd[j] = sgm_sgmE[j] = 0.1 * v;
            }
            for (k = 0; k < NCases; k++)
            {
                T[0][k] = 0;
                sgmT[k] = 0.5;
            }
        }

        // vn rows of vm values in one block; free_rows frees both.
        unsafe private double** rows(int vn, int vm)
        {
            int s;
            double** p = (double**)Module1.oqi((uint)(vn * sizeof(double*)));
            p[0] = (double*)Module1.oqi((uint)(vn * vm * sizeof(double)));
            for (s = 1; s < vn; s++)
                p[s] = p[0] + s * vm;
            return p;
        }

        unsafe private void free_rows(double** p)
        {
            if (p != null)
            {
                Module1.oqh(p[0]);
                Module1.oqh(p);
            }
        }

        unsafe private void copy_row(int vfrom, int vto)
        {
            int j, k;
            for (j = 0; j < M; j++)
            {
                mu[vto][j] = mu[vfrom][j];
                lmbd[vto][j] = lmbd[vfrom][j];
                sgmE[vto][j] = sgmE[vfrom][j];
            }
            for (k = 0; k < NCases; k++)
                T[vto][k] = T[vfrom][k];
        }

        /// <summary>
        /// Random-walk Metropolis step of one parameter of item j in row s, *vp, with width vsgm.
        /// vcur is LogLj at the current values; a step to sgmE_j &lt;= 0 is rejected.
        /// </summary>
        unsafe private void step(int j, int s, double* vp, double vsgm, int* vacpt, ref double vcur)
        {
            double old = *vp, nw = 0;
            *vp += vsgm * rn->rnorm();
            if (sgmE[s][j] > 0 && Math.Log(rn->rnd()) < (nw = LogLj(j, T[s], mu[s][j], lmbd[s][j], sgmE[s][j])) - vcur)
            {
                vcur = nw;
                (*vacpt)++;
            }
            else
                *vp = old;
        }

        /// <summary>
        /// The thread method: samples rows 1..NSimu from row 0, counting acceptances from zero,
        /// and then copies row NSimu into row 0, so a next run goes on from where this one ended.
        /// </summary>
        unsafe public void do_calc()
        {
            int s, j, k;
            double cur, p, d;
            OmegaMCMC.DispMessage f = new OmegaMCMC.DispMessage();
            f.Show();
            f.ShowMessage(msg + "I'm calculating...");
            for (j = 0; j < M; j++)
                acpt_mu[j] = acpt_lmbd[j] = acpt_sgmE[j] = 0;
            for (k = 0; k < NCases; k++)
                acpt_T[k] = 0;
            for (s = 1; s <= NSimu; s++)
            {
                if (s % 1000 == 0)
                    f.ShowMessage(msg + ": " + s.ToString() + "/" + NSimu.ToString());
                copy_row(s - 1, s);
                for (j = 0; j < M; j++)
                {
                    cur = LogLj(j, T[s], mu[s][j], lmbd[s][j], sgmE[s][j]);
                    step(j, s, mu[s] + j, sgmMu[j], acpt_mu + j, ref cur);
                    step(j, s, lmbd[s] + j, sgmLmbd[j], acpt_lmbd + j, ref cur);
                    step(j, s, sgmE[s] + j, sgm_sgmE[j], acpt_sgmE + j, ref cur);
                }
                for (k = 0; k < NCases; k++)
                {
                    // log ratio of the likelihood over the items times the N(0,1) prior of T_k
                    p = T[s][k] + sgmT[k] * rn->rnorm();
                    d = 0.5 * (sqr(T[s][k]) - sqr(p));
                    for (j = 0; j < M; j++)
                        d += 0.5 * (sqr((X[j][k] - mu[s][j] - lmbd[s][j] * T[s][k]) / sgmE[s][j])
                            - sqr((X[j][k] - mu[s][j] - lmbd[s][j] * p) / sgmE[s][j]));
                    if (Math.Log(rn->rnd()) < d)
                    {
                        T[s][k] = p;
                        acpt_T[k]++;
                    }
                }
            }
            copy_row(NSimu, 0);
            f.Close();
        }

        /// <summary>
        /// Frees all that Init allocated; harmless when called twice or before Init.
        /// </summary>
        unsafe public void clean()
        {
            free_rows(X);
            free_rows(mu);
            free_rows(lmbd);
            free_rows(sgmE);
            free_rows(T);
            X = mu = lmbd = sgmE = T = null;
            Module1.oqh(acpt_mu);
            Module1.oqh(acpt_lmbd);
            Module1.oqh(acpt_sgmE);
            Module1.oqh(acpt_T);
            Module1.oqh(sgmMu);
            Module1.oqh(sgmLmbd);
            Module1.oqh(sgm_sgmE);
            Module1.oqh(sgmT);
            Module1.oqh(rn);
            acpt_mu = acpt_lmbd = acpt_sgmE = acpt_T = null;
            sgmMu = sgmLmbd = sgm_sgmE = sgmT = null;
            rn = null;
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
