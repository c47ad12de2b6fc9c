/*
 * Drives DispPost and Form1 through their private click handlers, found by reflection, and checks
 * CalcDistri's density grid. Omega puts 20000 normal omega draws in Module1.bkf, sets the range
 * and quartile fields, and clicks the Omega button. The tests then read the MAP line from the
 * results file, check the picture size, save the graph as a bitmap, and check that closing
 * DispPost disposes Form1 and the writer they share. Answer runs a timer beside each click so that
 * the modal windows it opens get answered.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OmegaMCMC;
using Xunit;

public class DispPostTests
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    static void Click(Form f, string handler)
    {
        // Handlers take (sender, EventArgs), so a null sender is passed.
        f.GetType().GetMethod(handler, Private).Invoke(f, new object[] { null, EventArgs.Empty });
    }

    // Clicks, and answers the modal windows that the click opens, as Mono shows them: a file
    // dialog gets the file name and Save; a message box is closed, and its text returned.
    static string Answer(Form f, string handler, string file)
    {
        string said = null;
        // A Forms timer ticks on the UI thread, so its ticks still run inside the modal loop that
        // blocks the click below.
        var t = new Timer { Interval = 200 };
        t.Tick += (s, e) =>
        {
            // The newest modal form is the window on top.
            Form box = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
            if (box == null) return;
            // Only the file dialog has an editable name box; a message box has none, so it falls
            // through to the text read below.
            var name = box.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            if (name != null)
            {
                name.Text = file;
                // After Save the handler may open a message box, which a later tick answers.
                box.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
                return;
            }
            said = (string)box.GetType().GetField("msgbox_text", Private).GetValue(box);
            box.Close();
        };
        t.Start();
        Click(f, handler);
        // Reached only once every modal window has closed; said stays null if no message box
        // appeared.
        t.Stop();
        return said;
    }

    // Omega on a normal sample of mean 0.8 and SD 0.03, 20000 values, as GO leaves them.
    static unsafe DispPost Omega(string results)
    {
        // 5000 × 4 = 20000, the number of draws put in bkf.
        var dp = new DispPost { NSimu = 5000, nmcmc = 4, fout = new StreamWriter(results) };
        var r = new Random(3);
        double[] v = new double[20000];
        Module1.bkf = (double*)Module1.oqi((uint)(v.Length * sizeof(double)));
        for (int i = 0; i < v.Length; i++)
            v[i] = Module1.bkf[i] = 0.8 + 0.03 * Math.Sqrt(-2 * Math.Log(1 - r.NextDouble())) * Math.Cos(2 * Math.PI * r.NextDouble());
        Array.Sort(v);
        // The minimum, maximum, 25% and 75% points of the 20000 sorted values.
        dp.s_omega = v[0]; dp.e_omega = v[19999]; dp.omega_Q1 = v[5000]; dp.omega_Q3 = v[15000];
        dp.Show();
        Click(dp, "buttonOmega_Click");
        return dp;
    }

    [Fact]
    public void Omega_writes_the_MAP_and_draws_the_graph()
    {
        string results = Path.GetTempFileName();
        DispPost dp = Omega(results);
        dp.fout.Close();

        // Substring(13) skips the 13 characters of "Omega(MAP) = ", and the first word after it is
        // the value, expected near the sample mean 0.8.
        string line = File.ReadAllLines(results).Single(s => s.StartsWith("Omega(MAP) = "));
        Assert.InRange(double.Parse(line.Substring(13).Split(' ')[0]), 0.79, 0.81);
        Assert.EndsWith("kw = 1", line);
        var pb = (PictureBox)typeof(DispPost).GetField("pictureBox1", Private).GetValue(dp);
        Assert.Equal(dp.pw, pb.Image.Width);
        Assert.Equal(dp.ph, pb.Image.Height);
        Assert.True(dp.ClientSize.Width >= pb.Right && dp.ClientSize.Height >= pb.Bottom);
        dp.Dispose();
    }

    [Fact]
    public void Save_writes_the_graph_as_bmp()
    {
        // The extra extension makes a name that does not exist yet.
        string bmp = Path.GetTempFileName() + ".bmp";
        DispPost dp = Omega(Path.GetTempFileName());

        Assert.Equal(bmp + " was saved.", Answer(dp, "buttonSave_Click", bmp));
        byte[] b = File.ReadAllBytes(bmp);
        Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(b, 0, 2));
        // In a BMP header the width is a little-endian 32-bit int at byte 18.
        Assert.Equal(dp.pw, BitConverter.ToInt32(b, 18));
        dp.fout.Close();
        dp.Dispose();
    }

    [Fact]
    public void Close_on_DispPost_closes_Form1_and_its_results_file()
    {
        string results = Path.GetTempFileName();
        var f = new Form1();
        var fout = new StreamWriter(results);
        // Form1's own writer and save file name are set so that its "was saved" message names this
        // file.
        typeof(Form1).GetField("fout", Private).SetValue(f, fout);
        ((SaveFileDialog)typeof(Form1).GetField("saveFileDialog1", Private).GetValue(f)).FileName = results;
        var dp = new DispPost { pf = f, fout = fout };
        f.Show();
        // Unflushed text: finding it in the file below shows the close flushed the writer.
        fout.Write("kept");

        Assert.Equal(results + " was saved.", Answer(dp, "buttonClose_Click", null));
        Assert.True(f.IsDisposed);
        Assert.Equal("kept", File.ReadAllText(results));
        Assert.Throws<ObjectDisposedException>(() => fout.Write("x"));
    }

    [Fact]
    public unsafe void CalcDistri_density_integrates_to_one_and_peaks_at_the_centre()
    {
        double* p = stackalloc double[5];
        p[0] = 0.4; p[1] = 0.45; p[2] = 0.5; p[3] = 0.55; p[4] = 0.6;
        var cd = new ns_mcmc.CalcDistri();
        // Five samples symmetric about 0.5, so the density should peak at grid point 500, the
        // middle of 0..1000.
        cd.Init(1000, 0, 1000, 0.0, 1.0, 0.04, p, 5, "");
        cd.do_calc();
        double sum = 0;
        int max = 0;
        for (int i = 0; i <= 1000; i++)
        {
            // Each of the 1001 points stands for a step of 1/1000, so this sum approximates the
            // integral over [0, 1].
            sum += cd.distri[i] / 1000;
            if (cd.distri[i] > cd.distri[max]) max = i;
        }
        Assert.Equal(1.0, sum, 3);
        Assert.Equal(500, max);
        cd.Dispose();

        // Dispose frees distri too: twenty 80 MB grids must not stay mapped.
        long before = System.Diagnostics.Process.GetCurrentProcess().VirtualMemorySize64;
        // Each grid holds about 10000001 doubles; twenty kept grids would be about 1.6 GB, against
        // the 400 MB bound below.
        for (int k = 0; k < 20; k++)
        {
            cd = new ns_mcmc.CalcDistri();
            cd.Init(10000000, 0, 0, 0.0, 1.0, 0.04, p, 5, "");
            cd.Dispose();
        }
        Assert.True(System.Diagnostics.Process.GetCurrentProcess().VirtualMemorySize64 - before < 400000000);
    }
}
