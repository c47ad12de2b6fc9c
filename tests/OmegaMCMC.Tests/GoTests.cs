/*
 * Runs Form1.do_go on generated data files and reads back the results file. Simulate writes
 * one-factor scores with known loadings and error SDs, so the true omega is known; Run checks that
 * the returned DispPost shares Form1 and its writer, closes everything, and returns the lines; Row
 * reads one tab-separated result row. The LogLj test compares one item's log-likelihood with a
 * value worked out by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using OmegaMCMC;
using Xunit;

// the tests share Module1.bkf and the open forms
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GoTests
{
    static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    // Scores of item j = 3 + l[j] T + e, T ~ N(0,1), e ~ N(0, e[j]^2), written as the data file.
    static string Simulate(double[] l, double[] e, int n, string sep)
    {
        var r = new Random(7);
        // Box-Muller; 1 - NextDouble keeps the log argument above zero.
        Func<double> norm = () => Math.Sqrt(-2 * Math.Log(1 - r.NextDouble())) * Math.Cos(2 * Math.PI * r.NextDouble());
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, Enumerable.Range(0, n).Select(k =>
        {
            double t = norm();
            // One line per case, item scores joined by sep.
            return string.Join(sep, l.Select((lj, j) => (3 + lj * t + e[j] * norm()).ToString("F3")));
        }));
        return path;
    }

    static string[] Run(Form1 f, string data, out DispPost dp)
    {
        string results = Path.GetTempFileName();
        dp = f.do_go(data, results);
        Assert.Same(f, dp.pf);
        Assert.Same(Field(f, "fout"), dp.fout);
        // The writer must be closed before the file is read back.
        dp.fout.Close();
        dp.Dispose();
        f.Dispose();
        return File.ReadAllLines(results);
    }

    static double[] Row(string[] lines, string name)
    {
        // The asserts below treat field 0 as the mean and field 3 as the upper quartile.
        return lines.First(s => s.StartsWith(name + "\t")).Split('\t').Skip(1).Select(double.Parse).ToArray();
    }

    [Fact]
    public unsafe void Go_recovers_omega_and_fills_DispPost()
    {
        double[] l = { 0.8, 0.7, 0.9, 0.6, 0.75 }, e = { 0.6, 0.7, 0.5, 0.8, 0.65 };
        // sl = 3.75 and sl² = 14.0625; the squared errors sum to 2.1625, so omega = 14.0625 /
        // 16.225 ≈ 0.867.
        double sl = l.Sum(), omega = sl * sl / (sl * sl + e.Sum(x => x * x));
        DispPost dp;
        string[] lines = Run(new Form1(), Simulate(l, e, 200, " "), out dp);

        Assert.Equal("M = 5  NCases = 200  nmcmc = 4  NSimu = 5000", lines[0]);
        double[] om = Row(lines, "omega"), l3 = Row(lines, "lmbd[3]"), e5 = Row(lines, "sgmE[5]");
        Assert.InRange(om[0], omega - 0.05, omega + 0.05);
        Assert.Equal(om[0], dp.omega_mean, 9);
        Assert.Equal(om[3], dp.omega_Q3, 9);
        // Abs because flipping the signs of both the loadings and T leaves the data unchanged.
        Assert.Equal(Math.Abs(l3[0]), Math.Abs(dp.lmbd_mean[2]), 9);
        Assert.Equal(e5[2], dp.sgmE_Med[4], 9);
        Assert.True(dp.s_omega < om[1] && om[3] < dp.e_omega);
        Assert.Equal(20000, dp.NSimu * dp.nmcmc);
        double sum = 0;
        // bkf holds all 20000 omega draws; their mean must match the reported mean.
        for (int i = 0; i < 20000; i++) sum += Module1.bkf[i];
        Assert.Equal(om[0], sum / 20000, 9);
    }

    [Fact]
    public void Print_data_writes_the_scores_first()
    {
        var f = new Form1();
        ((System.Windows.Forms.CheckBox)Field(f, "checkBox1")).Checked = true;
        string data = Path.GetTempFileName();
        // commas, tabs, slashes, full-width spaces and a blank line between cases
        File.WriteAllLines(data, new[] { "1,2\t3", "", "2/2\u30002", "3 , 1 3", "2 3 4" });
        DispPost dp;
        string[] lines = Run(f, data, out dp);

        // Each score is followed by a tab, and a blank line ends the data before the header.
        Assert.Equal(new[] { "1\t2\t3\t", "2\t2\t2\t", "3\t1\t3\t", "2\t3\t4\t", "" }, lines.Take(5));
        Assert.Equal("M = 3  NCases = 4  nmcmc = 4  NSimu = 5000", lines[5]);
    }

    [Fact]
    public unsafe void LogLj_is_the_normal_log_likelihood_without_its_constant()
    {
        var mc = new ns_mcmc.MCMC();
        // Row 0 holds 9s that the expected value never uses; row 1 is the item read by LogLj(1,
        // ...).
        mc.Init(1, 1, 2, 3, new double[,] { { 9, 9, 9 }, { 1.0, 2.5, -0.5 } }, "");
        double* t = stackalloc double[3];
        t[0] = 0.2; t[1] = -1.0; t[2] = 0.7;
        double mu = 0.3, l = 1.2, s = 0.8;
        // -n log s with n = 3 cases, minus half the squared standardized residuals x - mu - l·t.
        double want = -3 * Math.Log(s)
            - 0.5 * Math.Pow((1.0 - mu - l * 0.2) / s, 2)
            - 0.5 * Math.Pow((2.5 - mu + l * 1.0) / s, 2)
            - 0.5 * Math.Pow((-0.5 - mu - l * 0.7) / s, 2);
        Assert.Equal(want, mc.LogLj(1, t, mu, l, s), 12);
        mc.Dispose();
        mc.clean();
    }
}
