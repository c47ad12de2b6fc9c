using System;
using System.Runtime.InteropServices;

/// <summary>
/// Unmanaged memory blocks, and the buffers that Form1 and DispPost share.
/// </summary>
unsafe static class Module1
{
    public static double* bkf; // omega samples of all chains, NSimu * nmcmc values
    public static double* bke; // omega density on the grid, NPoints + 1 values

    /// <summary>
    /// Returns a block of size bytes, which oqh frees.
    /// </summary>
    public static void* oqi(uint size)
    {
        return Marshal.AllocHGlobal((IntPtr)size).ToPointer();
    }

    public static void oqh(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }
}
